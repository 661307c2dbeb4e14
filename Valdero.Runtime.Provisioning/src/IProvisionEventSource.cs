using System;
using System.Collections.Generic;

using Valdero.Provisioning;

namespace Valdero.Runtime.Provisioning
{
    /// <summary>
    /// Defines an interface for exposing events related to provisioning.
    /// </summary>
    public interface IProvisionEventSource
    {
        #region Events

        /// <summary>
        /// Occurs when one or more nodes in the response have been provisioned
        /// successfully.
        /// </summary>
        event EventHandler<ProvisionEventArgs> ProvisionCompleted;

        /// <summary>
        /// Occurs when one or more nodes in the response have not been
        /// provisioned successfully.
        /// </summary>
        event EventHandler<ProvisionEventArgs> ProvisionFailed;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the source metadata.
        /// </summary>
        IDictionary<String, String> Metadata { get; }

        #endregion
    }
}
