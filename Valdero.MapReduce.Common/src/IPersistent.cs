/*
 * Contract for objects that write their state to a stream and read it back.
 */
using System.IO;

namespace Valdero.MapReduce
{
    public interface IPersistent
    {
        void Write(Stream stream);
        void Read(Stream stream);
    }
}
