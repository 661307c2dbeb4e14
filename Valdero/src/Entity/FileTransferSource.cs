namespace Valdero.Entity
{
    /// <summary>
    /// This enumeration is used to represent the file transfer protocol 
    /// supported for staging of files with the cluster.
    /// </summary>
    public enum FileTransferSource
    {
        /// <summary>
        /// The files will be transfered to the Valdero Store and thus are
        /// available within the cluster and internally.
        /// </summary>
        Internal = 0,
        /// <summary>
        /// The file resides on anyone of the supported protocols outside the 
        /// cluster and will be accessed from within the cluster using the
        /// protocol specific as return with the path information. Put differently,
        /// this source is for querying external locations within the cluster.
        /// </summary>
        External = 1,
        Local = 2,
        Source = 3
    }
}
