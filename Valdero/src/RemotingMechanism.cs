namespace Valdero
{
    /// <summary>
    /// This enumerated type defines the different possible types of
    /// remoting mechanism which can be used to host or contact a
    /// given running node in Valdero. Because Valdero might implement
    /// different strategies to achieve the same task each entity must
    /// define its preferences and offered mechanisms when it implements
    /// the <see cref="Valdero.Remoting.IRemotable"/> interfaces.
    /// </summary>
    public enum RemotingMechanism
    {
        /// <summary>
        /// Forces Remoting to use the TCP channel and marshal the remote objects
        /// as byte array. This is the default mechanism in Valdero
        /// </summary>
        TcpBinary,
    }
}
