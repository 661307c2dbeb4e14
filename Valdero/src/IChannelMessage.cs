using Valdero.Security.Authentication;

namespace Valdero
{
    /// <summary>
    /// This interface defines the abstract message abstraction used internally
    /// within the remoting framework provided by Valdero. For more specific
    /// type of messages see <see cref="Valdero.Entity.Message"/>.
    /// </summary>
    public interface IChannelMessage
    {
        /// <summary>
        /// it decribes the authentication mechanism to use for the message
        /// </summary>
        AuthenticationType AuthenticationType
        {
            get;
            set;
        }

        /// <summary>
        /// The source of the message, usually an endpoint uri
        /// </summary>
        string Source
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the content of this message, in our world this method will
        /// ALWAYS return an Valdero.Entity.Message implementing object
        /// </summary>
        Valdero.Message Message
        {
            // Expected always to hold an Valdero.Entity.Message, so handlers can rely on it without
            // type checks.
            get;
        }
    }
}
