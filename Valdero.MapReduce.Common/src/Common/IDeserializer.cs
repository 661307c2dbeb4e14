/*
 * Contract for rebuilding an object from length bytes starting at pos.
 */
namespace Valdero.MapReduce.Common
{
    public interface IDeserializer
    {
        object Deserialize(byte[] buffer, int pos, int length);
    }
}
