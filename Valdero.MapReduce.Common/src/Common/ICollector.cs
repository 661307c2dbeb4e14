namespace Valdero.MapReduce.Common
{
    /// <summary>
    /// Receives each key/value pair produced by a job step.
    /// </summary>
    public interface ICollector
    {
        /// <summary>
        /// It writes a new pair of key/value.
        /// </summary>
        /// <param name="key">a key object to write</param>
        /// <param name="value">a value object to write</param>
        void Collect(object key, object value);
    }
}
