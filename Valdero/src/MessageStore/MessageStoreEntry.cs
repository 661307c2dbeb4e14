using System.Runtime.Remoting.Messaging;
using Valdero.Entity;

namespace Valdero.MessageStore
{
    /// <summary>
    /// Holds a message waiting to be dispatched, with the target service and the callback for its
    /// reply.
    /// </summary>
    public class MessageStoreEntry : IMessageStoreEntry
    {
        private ResponseCallback responseCallback;
        /// <summary>
        /// Gets or sets the ResponseCallback related to the message.
        /// </summary>
        public ResponseCallback ResponseCallback
        {
            get { return this.responseCallback; }
            set { this.responseCallback = value; }
        }

        private Message request;
        /// <summary>
        /// Gets or sets the Message instance that has to be sent.
        /// </summary>
        public Message Request
        {
            get { return this.request; }
            set { this.request = value; }
        }

        /// <summary>
        /// Starts as false; the store is expected to set it once the request has been sent.
        /// </summary>
        private bool dispatched = false;
        /// <summary>
        /// Gets or sets a value indicating whether the message has been dispatched.
        /// </summary>
        public bool Dispatched
        {
            get { return this.dispatched; }
            set { this.dispatched = value; }
        }

        private IServiceDescription serviceDescription;
        /// <summary>
        /// Gets or sets the service that will be invoked.
        /// </summary>
        public IServiceDescription ServiceDescription
        {
            get { return this.serviceDescription; }
            set { this.serviceDescription = value; }
        }

        /// <summary>
        /// Arguments are stored without checks, so null values are accepted.
        /// </summary>
        public MessageStoreEntry(Message message, IServiceDescription serviceDescription, ResponseCallback responseCallback)
        {
            this.request = message;
            this.serviceDescription = serviceDescription;
            this.responseCallback = responseCallback;
        }
    }
}
