namespace Valdero.MapReduce.Internal
{
    /// <summary>
    /// The emit method to be called by the mapper.
    /// </summary>
    public delegate void MapEmitDelegate(object key, object value);
}
