using Valdero.Entity;

namespace Valdero.MessageStore
{
    /// <summary>
    /// A message store interface
    /// </summary>
    public interface IMessageStore
    {
        /// <summary>
        /// Add a message entry into the store
        /// </summary>
        /// <param name="entry"></param>
        void Add(IMessageStoreEntry entry);

        /// <summary>
        /// Notifies the scheduler.
        /// </summary>
        void Notify(IServiceDescription serviceDescription);

        /// <summary>
        /// Disposes the message store.
        /// </summary>
        void Shutdown();
    }
}
