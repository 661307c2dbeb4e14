namespace Valdero.Entity
{
    /// <summary>
    /// Implemented by anything that starts processes from a configurable directory.
    /// </summary>
    public interface ILocationAware
    {
        /// <summary>
        /// Gets or sets a working directory for a starting any process.
        /// </summary>
        string WorkingDirectory { get; set; }
    }
}
