namespace Valdero.Data
{
    /// <summary>
    /// This class represents the different types of file storage. 
    /// The components and service using the file transfers or the file
    /// channels are independent from these types. However the user need to know 
    /// the types in order to determine the appropriate configuration tp be used.
    /// </summary>
    public enum StorageType
    {
        Ftp,
        S3,
        Scp,
        Sfs
    }
}
