using System;

namespace Valdero
{
    /// <summary>
    /// This interface represents a general message handler which is the entity
    /// which is to be called by the remoting framework in order to activate
    /// the remoting services.
    /// The remoting framework set the Activator property of the
    /// <see cref="Valdero.ServiceProvider"/> object to be an instance of such an
    /// interface which retrieves such an instance from the
    /// <see cref="Valdero.ServiceInstance"/> hosted in that provider.
    /// </summary>
    public interface IMessageHandler
    {
        /// <summary>
        /// The input message is handled using the logic available in the
        /// handler and the response will be returned to the framework
        /// </summary>
        /// <param name="input">the input message received from the client</param>
        /// <returns>the output message to redirect to the client</returns>
        IChannelMessage HandleMessage(IChannelMessage input);
    }
}
