/*
 * Finds the host address by downloading a page, decoding it as UTF-8 and passing the text to an
 * IWebQueryParser. If the primary site fails, it tries a fixed backup site. If that also fails, it
 * uses the first address DNS returns for the local host name.
 */
using System.Text;
using Valdero.Runtime;
using System.Net;
namespace Valdero.Runtime.Common
{
    public class WebQueryResolver : InternetAddressResolver
    {
        /// <summary>
        /// The default parser requires the whole response to be an address; HeaderParser can be set
        /// instead when the address is followed by other text.
        /// </summary>
        private IWebQueryParser parser = new DirectIPParser();
        private string backupWebSite = "http://www.geekpedia.com/ipOrHost.php";
        private string webUrl = "http://www.whatismyip.com/automation/n09230945.asp";

        public IWebQueryParser WebQueryParser
        {
            get { return parser; }
            set { parser = value; }
        }

        public string WebSite
        {
            get { return webUrl; }
            set { webUrl = value; }
        }

        /// <summary>
        /// Only WebException triggers the fallbacks; a parser exception, such as a response that is
        /// not an address, propagates to Resolve. The DNS fallback takes AddressList[0] without
        /// filtering, so it may be IPv6.
        /// </summary>
        protected override string Locate()
        {
            string ret = "";
            WebClient wc = new WebClient();
            System.Text.UTF8Encoding uTF8Encoding = new UTF8Encoding();
            string serverResponse = "";

            try
            {
                // let us go to main site first
                serverResponse = uTF8Encoding.GetString(wc.DownloadData(WebSite));
                ret = parser.Parse(serverResponse);
            }
            catch (WebException)
            {
                ret = null;
                // site primary does not work... needs a backup
                try
                {
                    serverResponse = uTF8Encoding.GetString(wc.DownloadData(backupWebSite));
                    ret = parser.Parse(serverResponse);
                }
                catch (WebException)
                {
                    ret = Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
                }
            }
            return ret;
        }
    }
}
