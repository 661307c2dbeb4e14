using System;

namespace Valdero.Runtime
{
    /// <summary>
    ///     Represent a message that is meant only to know that a service is active or not.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Use this class to create message to be sent to a container only to know that
    ///         a service is properly responding to client requests.
    ///     </para>
    /// </remarks>
    /// <threadsafety static="true" instance="false"/>
    /// <seealso cref="Valdero.Runtime.Message" />
    [Serializable]
    public class ProbeQueryMessage : Message
    {
        #region Constructors
        /// <summary>
        /// Create the message by specifying the name of the node that
        /// is sending the query.
        /// </summary>
        /// <remarks>
        /// <para>
        ///     Use this constructor to construct a new query message containing the name of the node
        ///     that is sending the query. Any implementation of <see cref="Message"/> has to allow
        ///     to specify the sender of the message.
        /// </para>
        /// </remarks>
        /// <param name="sourceService">
        ///     A <see cref="String"/> containing the name of the service that is composed of the name
        ///     of the node, a dash and the name of the service.
        /// </param>
        /// <seealso cref="Message"/>
        /// <seealso cref="ServiceManager"/>
        public ProbeQueryMessage(string sourceService) :
            base(sourceService, Constants.MembershipCatalogue) { }
        #endregion
    }

    /// <summary>
    ///     Message indicating that the node is alive.
    /// </summary>
    /// <remarks>
    ///     <para>
    ///         Use this class to create reply message to be sent to a node that has
    ///         probed its availability with the use of <see cref="ProbeQueryMessage"/>.
    ///         By sending the reply message, the node indicates that it is physically connected
    ///         and the service targeted by the request is also running.
    ///     </para>
    /// </remarks>
    /// <threadsafety static="true" instance="false"/>
    /// <seealso cref="Message" />
    /// <seealso cref="ProbeQueryMessage" />
    /// <seealso cref="Message" />
    [Serializable]
    public class ProbeReplyMessage : Message
    {
        #region Constructors
        /// <summary>
        ///     Create an instance of this class specifying the source address of the
        ///     <see cref="ProbeQueryMessage"/> request corresponding to this reply
        ///     message.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///         To create a new <see cref="ProbeReplyMessage"/> it is necessary to
        ///         specify the source address of the correspondent
        ///         <see cref="ProbeQueryMessage" /> by which the request has been
        ///         performed.
        ///     </para>
        /// </remarks>
        /// <param name="message">
        ///     A <see cref="ProbeQueryMessage"/> object containing the message
        ///     sent by the node requiring availability information.
        /// </param>
        /// <seealso cref="Message"/>
        /// <seealso cref="ServiceManager" />
        public ProbeReplyMessage(ProbeQueryMessage message) :
            base(Constants.MembershipCatalogue, message.SourceService) { }
        #endregion
    }
}
