/*
 * Returns the first IPv4 address of the local host, judged by the absence of a colon in its text,
 * or an empty string when there is none.
 */
using System;
using Valdero.Runtime;
using System.Net;
namespace Valdero.Runtime.Common
{
    public class DnsQueryResolver : InternetAddressResolver
    {
        protected override string Locate()
        {
            IPHostEntry entry = Dns.GetHostEntry(Dns.GetHostName());
            string ret = "";
            foreach (IPAddress ip in entry.AddressList)
            {
                if (!ip.ToString().Contains(":"))
                {
                    ret = ip.ToString();
                    break;
                }
            }
            return ret;
        }
    }
}
