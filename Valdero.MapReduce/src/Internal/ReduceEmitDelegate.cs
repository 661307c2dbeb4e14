namespace Valdero.MapReduce.Internal
{
    /// <summary>
    /// The emit method to be called by the reducer.
    /// </summary>
    public delegate void ReduceEmitDelegate(object value);
}
