namespace Valdero.Data {
    /// <summary>
    /// This is an utility class that is used to provide an implementation of the
    /// remote file transfer services by encapsulating a well known or open source protocol
    /// that is FTP or SCP and provides the user with a uniform controller for managing
    /// and monitoring multiple stage in transfers and their events.
    /// </summary>
    class NamespaceDoc
    {
    }
}
