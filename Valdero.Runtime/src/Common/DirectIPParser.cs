/*
 * Parses the whole response text as an IP address and returns it in its canonical text form.
 */
using Valdero.Runtime.Common;
using System.Net;
namespace Valdero.Runtime.Common {
    public sealed class DirectIPParser: IWebQueryParser {
		public string Parse(string originalData)
		{
            return IPAddress.Parse(originalData).ToString();
		}
	}
}
