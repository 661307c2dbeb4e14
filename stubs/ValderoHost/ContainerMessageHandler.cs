// STAND-IN: part of the container host (see Program.cs). The remote endpoint of a node: it
// unwraps each channel message, hands it to the hosted service its TargetService names and
// wraps the reply.
using System;
using Valdero.Entity;
using Valdero.Security;

namespace Valdero.Runtime.Hosting
{
    /// <summary>
    /// Routes the messages that reach this node to its services.
    /// </summary>
    public class ContainerMessageHandler : MarshalByRefObject, IMessageHandler
    {
        private static readonly Logger logger = new Logger();

        public IChannelMessage HandleMessage(IChannelMessage input)
        {
            Message reply;
            try
            {
                Message message = SecureChannelHandler.GetMessage(input);
                reply = Dispatch(message);
            }
            catch (Exception ex)
            {
                logger.Error("Container: cannot handle a message.", ex);
                reply = new ErrorMessage(Constants.Container, String.Empty, ex);
            }
            return SecureChannelHandler.CreateChannelMessage(reply, MessageDispatcher.AuthenticationType);
        }

        /// <summary>
        /// Hands the message to the service it is addressed to: an unknown service or a failure
        /// answers an error, a service with nothing to answer an empty message.
        /// </summary>
        public static Message Dispatch(Message message)
        {
            IService service = Container.GetService(message.TargetService);
            if (service == null)
            {
                return new ErrorMessage(Constants.Container, message.SourceService,
                    String.Format("The service {0} is not hosted on this node.", message.TargetService));
            }
            try
            {
                return service.HandleMessage(message) ?? new EmptyMessage();
            }
            catch (Exception ex)
            {
                logger.Error(String.Format("Container: the service {0} failed on {1}.", service.Name, message.GetType().Name), ex);
                return new ErrorMessage(service.Name, message.SourceService, IOUtil.GetSerializableException(ex));
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
