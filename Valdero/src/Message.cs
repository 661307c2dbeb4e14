using System;
using System.Net;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization;
using System.Text;
using Valdero.MessageStore;
using Valdero.Runtime;
using Valdero.Security;
using Valdero.Security.Authentication;
using Valdero.Security.Cryptography;
using Valdero.Entity;
using Logger = Valdero.Logger;


namespace Valdero
{
    [Serializable]
    public sealed class QuerySoftwareMessage : Message
    {
        public QuerySoftwareMessage()
            : base("QueryClient", "MembershipCatalogue")
        {
        }
    }


    /// <summary>
    /// Represents the exception thrown when it is not possible to decode a received message.
    /// </summary>
    [Serializable]
    public class UnknownReplyException : FrameworkException
    {
        /// <summary>
        /// Gets the reply message the exception has been raised for.
        /// </summary>
        /// <value>The reply message, or null if not available.</value>
        protected Message replyMessage;
        public Message ReplyMessage 
        {
            get { return replyMessage; }
        }


        public UnknownReplyException()
        {
        }

        /// <summary>
        /// Creates a new instance of this exception based on the message that has not been correctly decoded.
        /// </summary>
        /// <param name="replyMessage">The message that has not been correctly decoded.</param>
        public UnknownReplyException(Message replyMessage)
            : this(String.Format("Unknown reply : {0}", replyMessage))
        {
            this.replyMessage = replyMessage;
        }

        public UnknownReplyException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of this exception based on the message that has not been correctly decoded.
        /// </summary>
        /// <param name="replyMessage">The message that has not been correctly decoded.</param>
        /// <param name="message">The descriptive message to associate to the exception.</param>
        public UnknownReplyException(string message, Message replyMessage)
            : this(string.Format("{0}. Message : {1}", message, replyMessage))
        {
            this.replyMessage = replyMessage;
        }

        public UnknownReplyException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UnknownReplyException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            object value = info.GetValue("replyMessage", typeof(Message));
            if (value != null)
            {
                this.replyMessage = (Message)value;
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("replyMessage", replyMessage, typeof(Message));
        }
    }


    /// <summary>
    /// Represents a general communication error.
    /// </summary>
    [Serializable]
    public class CommunicationException : FrameworkException
    {
        public CommunicationException()
        {
        }


        public CommunicationException(string message)
            : base(message)
        {
        }


        public CommunicationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }


        protected CommunicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }


    [Serializable]
    public class PassiveMasterAccessException : Exception
    {
        public PassiveMasterAccessException()
        {
        }


        protected PassiveMasterAccessException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }


    [Serializable]
    public class ApplicationNotExistException : Exception
    {
        public ApplicationNotExistException()
        {
        }


        protected ApplicationNotExistException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public abstract class Message
    {
        /// <summary>
        /// Identifies the default source service (Valdero term) default name for anonymous messages.
        /// </summary>
        public const String DEFAULT_SOURCE_SERVICE = "AnonymousSource";
        /// <summary>
        /// Identifies the default target service (Valdero term) default name for anonymous messages.
        /// </summary>
        public const String DEFAULT_TARGET_SERVICE = "AnonymousTarget";

        private readonly String id;
        private readonly String sourceService;
        private readonly String targetService;
        private String sourceNode;
        private String targetNode;
        private readonly DateTime timestamp;

        private Boolean internalMessage = false;
        private Int32 timeToLive = 5;
        private byte[] securityToken;

        /// <summary>
        /// Gets the unique message identifier.
        /// </summary>
        public String Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Gets the source (kernel) service that has sent this message.
        /// </summary>
        public String SourceService
        {
            get
            {
                return sourceService;
            }
        }

        /// <summary>
        /// Gets the target (kernel) service the message is sent to.
        /// </summary>
        public String TargetService
        {
            get
            {
                return targetService;
            }
        }

        /// <summary>
        /// Gets or sets the source node that has dispatched this message.
        /// </summary>
        public String SourceNode
        {
            get
            {
                return sourceNode;
            }

            internal set
            {
                this.sourceNode = value;
            }
        }

        /// <summary>
        /// Gets or sets the target node the message is sent to.
        /// </summary>
        public String TargetNode
        {
            get
            {
                return targetNode;
            }

            internal set
            {
                this.targetNode = value;
            }
        }

        /// <summary>
        /// Gets a flag indicating whether the message is internal or not.
        /// </summary>
        public Boolean InternalMessage
        {
            get
            {
                return internalMessage;
            }
            set { internalMessage = value; }
        }

        /// <summary>
        /// Gets the date and the time when this message has been created.
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                return timestamp;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the time-to-live of this message
        /// </summary>
        public Int32 TimeToLive
        {
            get
            {
                return timeToLive;
            }

            set
            {
                timeToLive = value;
            }
        }

        public byte[] SecurityToken
        {
            get { return securityToken; }
            set { securityToken = value; }
        }

        /// <summary>
        /// Creates a new Message instance setting two default source and target
        /// services: <b>AnonymousSource</b>, meaning the message is anonymous
        /// - do not know it source service, and <b>AnonymousTarget</b>, meaning
        /// the message has not specifically directed to a target service.
        /// </summary>
        protected Message() : this(DEFAULT_SOURCE_SERVICE, DEFAULT_TARGET_SERVICE)
        {
        }


        /// <summary>
        /// Creates a Message instance setting the provided target service and
        /// specifying that the source service is anonymous, that is, it does not
        /// expose its source service.
        /// </summary>
        /// <param name="targetService">The service this message is sent to.</param>
        protected Message(String targetService) : this(DEFAULT_SOURCE_SERVICE, targetService)
        {
        }
    

        /// <summary>
        /// Creates a new instance of a Message, nominating the source and the
        /// target service inside the kernel for this message.
        /// </summary>
        /// <param name="sourceService">The service that has sent this message.</param>
        /// <param name="targetService">The target service for this message.</param>
        protected Message(String sourceService, String targetService)
        {
            this.sourceService = sourceService;
            this.targetService = targetService;

            timestamp = DateTime.Now;
            id = Util.GetGloballyUniqueId();
        }


        protected Message(SerializationInfo info, StreamingContext context)
        {
            id = info.GetString("id");
            internalMessage = info.GetBoolean("internalMessage");
            sourceNode = info.GetString("sourceNode");
            sourceService = info.GetString("sourceService");
            targetNode = info.GetString("targetNode");
            targetService = info.GetString("targetService");
            timestamp = info.GetDateTime("timeStamp");
            timeToLive = info.GetInt32("timeToLive");
            securityToken = info.GetValue("securityToken", typeof(byte[])) as byte[];
        }


        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(GetType().Name).AppendLine();
            builder.AppendFormat("Id : {0}", Id).AppendLine();
            builder.AppendFormat("SourceNode : {0}/{1}", sourceNode, sourceService).AppendLine();
            builder.AppendFormat("TargetNode : {0}/{1}", targetNode, targetService).AppendLine();
            builder.AppendFormat("Timestamp : {0}", timestamp.ToString("dd-MMM-yyyy HH:mm:ss.fff")).AppendLine();
            builder.AppendFormat("TTL : {0} hops", timeToLive);
            return builder.ToString();
        }


        protected void BaseGetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("id", id);
            info.AddValue("internalMessage", internalMessage);
            info.AddValue("sourceNode", sourceNode);
            info.AddValue("sourceService", sourceService);
            info.AddValue("targetNode", targetNode);
            info.AddValue("targetService", targetService);
            info.AddValue("timeStamp", timestamp);
            info.AddValue("timeToLive", timeToLive);
            info.AddValue("securityToken", securityToken, typeof(byte[]));
        }
    }

    [Serializable]
    public class OwnEndPoint
    {
        private int port;
        private RemotingMechanism remotingMechanism;

        public int Port
        {
            get { return port; }
            set { port = value; }
        }


        public RemotingMechanism RemotingMechanism
        {
            get { return remotingMechanism; }
            set { remotingMechanism = value; }
        }


        public string Host
        {
            get
            {
                RemoteEndPoint remote = this as RemoteEndPoint;
                return remote != null ? remote.Host : Dns.GetHostName();
            }
        }
	

        public OwnEndPoint(int port, RemotingMechanism remotingMechanism)
        {
            this.port = port;
            this.remotingMechanism = remotingMechanism;
        }


        public RemoteEndPoint ToRemoteEndPoint() 
        {
            return new RemoteEndPoint(Dns.GetHostName(), port, remotingMechanism);
        }
    }
}

namespace Valdero
{
    /// <summary>
    /// Represents the per-process message dispatcher singleton object in charge of
    /// sending synchronous messages to their destination.
    /// The <i>MessageDispatcher</i> is a static resource in a running process and acts as a mailbox
    /// component of the messaging framework. By calling SendMessage methods overloads
    /// it is possible to dispatch messages over the network. Please note that there is
    /// no means to dispatch one-way messages, that is, messages that has to be sent and
    /// never return any answer to the sender node. To check whether the remote service
    /// has processed correctly the message or an exception has occurred, simply check
    /// the message type of the reply message returned by the SendMessage invoation.
    /// </summary>
    public static class MessageDispatcher
    {
        private const int DEFAULT_ATTEMPTS = 2;

        /// <summary>
        /// Gets or sets a flag indicating whether to log incoming and outgoing messages.
        /// </summary>
        public static Boolean LogMessages
        {
            get { return logMessages; }
            set { logMessages = value; }
        }

        /// <summary>
        /// Gets or sets the max number of attempts a message dispatcher will use to dispatch
        /// a message. If the message dispatching encounters a problem, it will retry for
        /// <b>MaxAttempts-1</b> times and then it will signal a communication error.
        /// </summary>
        public static Int32 MaxAttempts
        {
            get { return maxAttempts; }
            set { maxAttempts = value; }
        }



        /// <summary>
        /// Gets or sets the local node URI.<br />
        /// When messages are sent the <i>SourceNode</i> property is set to this value.
        /// </summary>
        public static String LocalNode
        {
            get { return localNode; }
            set { localNode = value; }
        }

        public static IMessageStore MessageStore
        {
            get { return messageStore; }
            set { messageStore = value; }
        }

        public static AuthenticationType AuthenticationType
        {
            get { return authenticationType; }
            set { authenticationType = value; }
        }

        /// <summary>
        /// Configures the MessageDispatcher to act as a clients proxy when submitting jobs to
        /// Valdero or sending request messages. <i>LocalNode</i> will be set to the local host,
        /// which is not visible from the grid nodes.
        /// </summary>
        public static void Configure()
        {
            Configure(false, null);
        }

        /// <summary>
        /// Configures the MessageDispatcher to act as a clients proxy when submitting jobs to
        /// Valdero or sending request messages. <i>LocalNode</i> will be set to the local host,
        /// which is not visible from the grid nodes.
        /// </summary>
        /// <param name="isSecure">Flag indicating whether the message dispatch should go through
        /// a secure channel.
        /// </param>
        public static void Configure(Boolean isSecure)
        {
            Configure(isSecure, null);
        }

        /// <summary>
        /// Configures the MessageDispatcher .
        /// </summary>
        /// <param name="isSecure">Flag indicating whether the message dispatch should go through
        /// a secure channel.</param>
        /// <param name="sourceNode">Second property to Set to the Local Node</param>
        public static void Configure(Boolean isSecure, string sourceNode)
        {
            try
            {
                logger.Debug("Registering a client tcp channel...");
                ChannelServices.RegisterChannel(new TcpClientChannel(), isSecure);
            }
            catch (RemotingException e)
            {
                logger.Debug(string.Format("Error registering channel [Msg:{0}, Type:{1}].", e.Message, e.GetType().FullName), e);
            }

            if(!string.IsNullOrEmpty(sourceNode))
                    LocalNode = sourceNode;
        }

        /// <summary>
        /// Shuts down the MessageDispatcher and saves the unsent messages.
        /// </summary>
        public static void Shutdown()
        {
            MessageStore.Shutdown();
        }

        private static void ResolveNodeName()
        {
            try
            {
                var address = NetworkUtil.GetHostIPAddress();
                LocalNode = address.ToString();
            }
            catch (NullReferenceException)
            {
                throw new Exception("Node does not have an IP address assigned other than the loopback address.");
            }
        }

        private static Message SendMessage(string sourceNode, string targetNode, Message messageToSend, int numberOfAttempts)
        {
            if (logMessages)
            {
                logger.Info("Outgoing message: " + messageToSend);
            }

            Message returnMsg = null;

            if (messageToSend == null)
                throw new ArgumentNullException("messageToSend");

            if (messageToSend.TargetService == null)
                throw new ArgumentException("The TargetService of the message to send cannot be null!");

            if (messageToSend.TargetService.Trim().Length == 0)
                throw new ArgumentException("The TargetService of the message to send cannot be empty!");

            if (sourceNode == null)
                throw new ArgumentNullException("sourceNode");

            if (sourceNode.Trim().Length == 0)
            {
                throw new ArgumentException("sourceNode cannot be empty!", "sourceNode");
            }

            if (targetNode == null)
                throw new ArgumentNullException("targetNode");

            if (targetNode.Trim().Length == 0)
                throw new ArgumentException("targetNode cannot empty!", "targetNode");

            if (numberOfAttempts < 1)
                throw new ArgumentException("The number off attempts must be at least one.", "numberOfAttempts");

            messageToSend.SourceNode = sourceNode;
            messageToSend.TargetNode = targetNode;

            int waitTime = 10000;
            int i = 1;

            IMessageHandler target = GetRemoteMessageHandler(targetNode);
            IChannelMessage messageToSendToChannel =
                SecureChannelHandler.CreateChannelMessage(messageToSend, authenticationType);

            while (i <= numberOfAttempts)
            {
                try
                {
                    IChannelMessage returnMessge = target.HandleMessage(messageToSendToChannel);
                    returnMsg = SecureChannelHandler.GetMessage(returnMessge);
                }
                catch (RemotingException remotingEx)
                {
                    if (i < numberOfAttempts)
                    {
                        logger.Debug("Error sending message [{0}, {1} => {2}/{3}]. Retrying, attempt {4} ... ",
                                     messageToSend == null ? "<NULL>" : messageToSend.GetType().FullName,
                                     messageToSend == null ? "<NULL>" : messageToSend.SourceService, targetNode,
                                     messageToSend == null ? "<NULL>" : messageToSend.TargetService, i);

                        waitTime = Util.GetNextBackOffTime(ref i, numberOfAttempts);
                        System.Threading.Thread.Sleep(waitTime);
                    }
                    else
                    {
                        throw new CommunicationException(string.Format("Error sending message to {0} [Msg:{1}, Type:{2}, source:{3}].", targetNode, remotingEx.Message, remotingEx.GetType().FullName, sourceNode), remotingEx);
                    }
                    continue;
                }
                catch (System.Net.Sockets.SocketException socketEx)
                {
                    if (i < numberOfAttempts)
                    {
                        logger.Debug("Error sending message to {0} [Msg: {2}, Type:{3}]. Retrying, attempt {1} ... ", targetNode, i, socketEx.Message, socketEx.GetType().FullName);
                        waitTime = Util.GetNextBackOffTime(ref i, numberOfAttempts);
                        System.Threading.Thread.Sleep(waitTime);
                    }
                    else
                    {
                        throw new CommunicationException(string.Format("Error sending message to {0} [Msg:{1}, Type:{2}, source:{3}].", targetNode, socketEx.Message, socketEx.GetType().FullName, sourceNode), socketEx);
                    }
                    continue;
                }
                catch (ValderoAuthenticationException authError)
                {
                    // some times the autehntication may fail because the server
                    // needs a bit more time to start the auth service
                    //Let's retry...
                    if (i < numberOfAttempts)
                    {
                        logger.Debug("Error sending message to {0}: [Msg:{1}, Type:{2}].", targetNode, authError.Message, authError.GetType().FullName);
                        waitTime = Util.GetNextBackOffTime(ref i, numberOfAttempts);
                        System.Threading.Thread.Sleep(waitTime);
                    }
                    else
                    {
                        throw authError;
                    }
                    continue;
                }

                break;
            }
            return returnMsg;
        }

        public static Message SendMessage(NodeInfo targetNode, Message messageToSend)
        {
            string sourceNode = LocalNode;
            if (string.IsNullOrEmpty(sourceNode))
            {
                sourceNode = NetworkUtil.GetIPByHostName(Dns.GetHostName());
            }
            Message returnMessage = SendMessage(sourceNode, targetNode.Uri.ToString(), messageToSend);
            return returnMessage;
        }

        public static Message SendMessage(string targetServiceUri, Message messageToSend)
        {
            if (string.IsNullOrEmpty(LocalNode))
            {
                ResolveNodeName();
            }
            Message returnMessage = SendMessage(LocalNode, targetServiceUri, messageToSend);
            return returnMessage;
        }

        public static Message SendMessage(Uri targetNode, Message messageToSend)
        {
            string sourceNode = LocalNode;
            if (string.IsNullOrEmpty(sourceNode))
            {
                sourceNode = NetworkUtil.GetIPByHostName(Dns.GetHostName());
            }
            Message returnMessage = SendMessage(sourceNode, targetNode.ToString(), messageToSend);
            return returnMessage;
        }


        /// <summary>
        /// Sends a message from a given source node to a target node. Please note
        /// that the source node is not necessarily the local node and in fact
        /// it could be configured, if the sending protocol is SOAP, to send a message
        /// that is actually routed via the remoting infrastructure to an external
        /// node (at Web Service level), setting forward the node that has originally
        /// sent the message.
        /// </summary>
        /// <param name="sourceNode">The sending node.</param>
        /// <param name="targetNode">The destination node. <b>Cannot be null nor empty</b>.</param>
        /// <param name="messageToSend">The message to send.</param>
        /// <returns></returns>
        public static Message SendMessage(string sourceNode, string targetNode, Message messageToSend)
        {
            Message returnMessage = null;
            try
            {
                returnMessage = SendMessage(sourceNode, targetNode, messageToSend, MaxAttempts);
            }
            catch (CommunicationException e)
            {
                returnMessage = new ErrorMessage(e);
            }
            catch (Exception e)
            {
                logger.Info("Error sending message:" + e.Message);
                String typeMsg = "";
                if (messageToSend.GetType() != null) typeMsg = messageToSend.GetType().FullName;

                logger.Error(String.Format("Error sending message 1 [Msg:{0}, Type:{1}, TypeMsg:{2}].", e.Message, e.GetType().FullName, typeMsg), e);
                returnMessage = new ErrorMessage(new FrameworkException(e.Message, e));
            }
            return returnMessage;
        }


        public static Message SendMessage(string sourceNode, string targetNode, Message messageToSend, bool deferredSend,
                                          ResponseCallback responseCallback)
        {
            Message returnMessage = null;
            try
            {
                returnMessage = SendMessage(sourceNode, targetNode, messageToSend, MaxAttempts);
            }
            catch (CommunicationException e)
            {
                if (deferredSend)
                {
                    IServiceDescription serviceAddress = new ServiceAddress(targetNode, messageToSend.TargetService);
                    IMessageStoreEntry messageStoreEntry = new MessageStoreEntry(messageToSend, serviceAddress, responseCallback);
                    messageStore.Add(messageStoreEntry);
                }
                else
                {
                    returnMessage = new ErrorMessage(e);
                }
            }
            catch (Exception e)
            {
                String typeMsg = "";
                if (messageToSend.GetType() != null) typeMsg = messageToSend.GetType().FullName;

                logger.Error(String.Format("Error sending message [Msg:{0}, Type:{1}, TypeMsg:{2}].", e.Message, e.GetType().FullName, typeMsg), e);
                returnMessage = new ErrorMessage(new FrameworkException(e.Message, e));
            }

            return returnMessage;
        }

        private static IMessageHandler GetRemoteMessageHandler(string targetNodeUri)
        {
            IMessageHandler remoteMessageHandler = (IMessageHandler)Activator.GetObject(typeof(IMessageHandler), NetworkUtil.GetIPv6CompatibleUri(targetNodeUri));
            return remoteMessageHandler;
        }

        /// <summary>
        /// Holds the logger used for this class.
        /// </summary>
        private readonly static Logger logger = new Logger();

        private static int maxAttempts = 2;
        private static string localNode = null;
        private static bool logMessages = false;
        private static IMessageStore messageStore;
        private static AuthenticationType authenticationType = AuthenticationType.Password;
    }

    [Serializable]
    public class RemoteEndPoint : OwnEndPoint
    {
        private string host;

        public string Host
        {
            get { return host; }
            set { host = value; }
        }
	

        public RemoteEndPoint(string host, int port, RemotingMechanism remotingMechanism) : base(port, remotingMechanism)
        {
            this.host = host;
        }
    }

    internal class NamespaceDoc
    {
        public NamespaceDoc()
        {
        }
    }
}
