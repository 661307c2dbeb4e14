using System;
using System.Runtime.Serialization;

namespace Valdero.Data
{
    /// <summary>
    /// This class represents a ticket object used to interact with and agains a
    /// specific storage. No assumption is made about the real content of this
    /// object that are specified only by the underlying file transfer provider.
    /// It is supposed that such a ticket has at least an access point and the
    /// name of the application using it.
    /// </summary>
    [Serializable]
    public abstract class StorageTicket : ISerializable
    {
        private Uri baseUri;
        private string applicationId;
        
        /// <summary>
        /// Gets the URI for the access point of the underlying provider.
        /// </summary>
        public Uri BaseUri
        {
            get { return this.baseUri; }
        }

        /// <summary>
        /// Gets the identifier of the application using this ticket.
        /// </summary>
        public string Application
        {
            get { return this.applicationId; }
        }

        /// <summary>
        /// Initializes a new instance of the StorageTicket class.
        /// </summary>
        public StorageTicket(string applicationId, Uri baseUri)
        {
            this.applicationId = applicationId;
            this.baseUri = baseUri;
        }

        /// <summary>
        /// Deserializes the ticket object.
        /// </summary>
        public StorageTicket(SerializationInfo info, StreamingContext context)
        {
            this.applicationId = info.GetString("applicationId");
            this.baseUri = info.GetValue("baseUri", typeof(Uri)) as Uri;
        }

        /// <summary>
        /// Serializes the ticket object.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("applicationId", this.applicationId);
            info.AddValue("baseUri", this.baseUri);
        }
    }
}
