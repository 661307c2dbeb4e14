namespace Valdero.Data.Entity {
    /// <summary>
    /// This namespace contains the entities describing the files being transferred
    /// and the storage hosts used by the file transfer services.
    /// </summary>
    class NamespaceDoc
    {
    }
}
