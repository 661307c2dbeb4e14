/*
 * Contract that turns one value into a new byte array.
 */
namespace Valdero.MapReduce.Common
{
    public interface ISerializer
    {
        byte[] Serialize(object value);
    }
}
