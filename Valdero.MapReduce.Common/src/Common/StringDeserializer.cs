/*
 * Turns a byte range back into a string with ASCII decoding; bytes above 127 decode as '?'.
 */
using System.Text;

namespace Valdero.MapReduce.Common
{
    public class StringDeserializer : IDeserializer
    {
        #region IDeserializer Members

        public object Deserialize(byte[] buffer, int pos, int length)
        {
            return encoding.GetString(buffer, pos, length);
        }

        #endregion IDeserializer Members

        #region private members

        static ASCIIEncoding encoding = new ASCIIEncoding();
        #endregion

    }
}
