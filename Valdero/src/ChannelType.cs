namespace Valdero
{
    /// <summary>
    /// This static class simply defines string constants for Valdero.Remoting
    /// communicaiton protocols i.e. Http, Tcp, Ipc
    /// </summary>
    public static class ChannelType
    {
        /// <summary>
        /// These are lowercase scheme names, matching the scheme part of endpoint URIs such as the
        /// one in DefaultManagerUri.
        /// </summary>
        public const string Http = "http";
        public const string Tcp = "tcp";
        public const string Ipc = "ipc";
    }
}
