using System;

using Valdero.Runtime;

namespace Valdero.Licensing
{
    /// <summary>
    /// Represents the message which is sent by the license
    /// service in order to inform the execution services that
    /// they should stop its execution becouse the license
    /// limit is exceeded.
    /// </summary>
    [Serializable()]
    public class LicenseLimitMessage : Message
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseLimitMessage"/> class.
        /// </summary>
        /// <param name="targetService">The target service.</param>
        public LicenseLimitMessage(string targetService)
            : base(targetService)
        {
            // this message should only be sent internally
            base.InternalMessage = true;
        }
    }
}
