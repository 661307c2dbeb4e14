using System;
using System.Runtime.Serialization;
using System.Text;

using Valdero.Entity;

namespace Valdero.Runtime {
    /// <summary>
    ///     Class for all Valdero service client.
    /// </summary>
    /// <remarks>
    /// <para>
    /// 	This is an abstract class that provides the common functionality 
    ///     of sending a message to the corresponding service container.
    ///     It also carries address and configuration information which
    ///     could be used to interact with the respective service.
    /// </para>
    /// </remarks>
    /// <example>
    /// <para>
    /// 	The example below illustrates how to implement a simple service
    ///     client which is able to carry out two tasks: downlaod a file
    ///     from a file store to the local directory and to upload a file
    ///     from the local directory to a file store. (Note: for simplicity,
    ///     an Valdero service is indicated as a file store.):
    /// </para>
    /// <code>
    /// public class FileServiceClient : DefaultServiceClient
    /// {
    ///     public FileServiceClient()
    ///     {
    ///     }
    ///                                                                                       
    ///     public void UploadFile(string filePath)
    ///     {
    ///         FileTransferMessage req = new FileTransferMessage(filePath);
    ///         SendMessage(req);
    ///     }
    ///     
    ///     public void DownloadFile(string filePath)
    ///     {
    ///         FileRequestMessage req = new FileRequestMessage(filePath);
    ///         FileTransferMessage reply = (FileTransferMessage)SendMessage(req);
    ///     }
    /// }
    /// </code>
    /// </example>
    [Serializable]
    public abstract class DefaultServiceClient : IServiceClient, ISerializable
    {
        #region Fields.
        protected string serviceUrl;
        protected string clientName;
        protected string service;
        protected string host;
        protected Configuration configuration;
        protected byte[] securityToken;

        #endregion


        #region Properties.

        /// <summary>
        /// Get a <see cref="string" /> containing the URL of the server this
        /// class connects to, when communicating with it.
        /// </summary>
        public string ServiceUrl
        {
            get { return serviceUrl; }
        }

        public string ClientName
        {
            get { return clientName; }
        }

        public String Service
        {
            get { return service; }
            set { service = value; }
        }

        public string Host
        {
            get { return host; }
            set { host = value; }
        }

        public Configuration Configuration
        {
            get { return configuration; }
            set { 
                configuration = value;
                this.securityToken = configuration.UserCredential != null ?
                    configuration.UserCredential.ToByte() : null;
            }
        }
        #endregion

        #region Constructors.

        protected DefaultServiceClient(string clientName, string service, string serviceUrl)
        {
            this.clientName = clientName;
            this.service = service;
            this.serviceUrl = serviceUrl;
        }

        protected DefaultServiceClient(SerializationInfo info, StreamingContext context)
        {
            this.host = info.GetString("host");
            this.service = info.GetString("service");
            this.serviceUrl = info.GetString("serviceUrl");
            this.clientName = info.GetString("clientName");
            configuration = info.GetValue("configuration", typeof(Configuration)) as Configuration;
            if (configuration != null)
                this.Configuration = configuration;
        }
        #endregion

        #region ISerializable Members
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            
            info.AddValue("host", host);
            info.AddValue("clientName", clientName);
            info.AddValue("serviceUrl", serviceUrl);
            info.AddValue("service", service);
            info.AddValue("configuration", configuration);
        }
        #endregion
        #region Protected Methods

        /// <summary>
        ///     Send a message to the server with which it interact and
        ///     synchronously wait for the reply message.
        /// </summary>
        /// <param name="message">
        ///     A <see cref="Message" />, or one of its subclasses, that is the 
        ///     request to be sent.
        /// </param>
        /// <returns>
        ///    A <see cref="Message" />, or a subclasse, object containing the
        ///    reply to the last request sent.
        /// </returns>
        /// <seealso cref="Message"/>
        protected Message SendMessage(Message message)
        {
            string source = this.ClientName == null ? this.Host : this.ClientName;
            message.SecurityToken = this.securityToken;
            Message reply = MessageDispatcher.SendMessage(source, this.ServiceUrl, message);
            return reply;
        }
        #endregion
    }
}
