using Valdero.Entity;

namespace Valdero.MessageStore
{
    /// <summary>
    /// A message store entry.
    /// </summary>
    public interface IMessageStoreEntry
    {
        /// <summary>
        /// Gets or sets a response callback handler.
        /// </summary>
        ResponseCallback ResponseCallback { get; set; }

        /// <summary>
        /// Gets or sets a request message.
        /// </summary>
        Message Request { get; set; }

        /// <summary>
        /// Gets or sets a service description.
        /// </summary>
        IServiceDescription ServiceDescription { get; set; }

        /// <summary>
        /// Gets or sets whether a message has been dispatched or not.
        /// </summary>
        bool Dispatched { get; set; }
        
    }
    /// <summary>
    /// A message store response callback delegate.
    /// </summary>
    /// <param name="message"></param>
    public delegate void ResponseCallback(Message message);
}
