/*
 * Extracts an address from the leading run of digits and dots in a response and parses only that
 * prefix.
 */
using Valdero.Runtime.Common;
using System.Net;
namespace Valdero.Runtime.Common {
    public sealed class HeaderParser: IWebQueryParser {
        public string Parse(string originalData)
        {
            int i = -1;
            bool more = true;
            while (more)
            {
                i++;
                more = i < originalData.Length;
                if (more)
                {
                    char c = originalData[i];
                    more = (c >= '0' && c <= '9') || c == '.';
                }
            }
            return IPAddress.Parse(originalData.Substring(0, i)).ToString();
        }
	}
}
