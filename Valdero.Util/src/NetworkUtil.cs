using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace Valdero
{
    /// <summary>
    /// This class provides utility methods for dealing with network resources
    /// </summary>
    public class NetworkUtil
    {
        /// <summary>
        /// Represents the status of a probed port
        /// </summary>
        public enum PortStatus {
            Free = 0x0,
        }

        public const string LoopbackAddress = "127.0.0.1";
        public const string Localhost = "localhost";
        public const int TestTelnetPort1 = 5986;
        public const int TestTelnetPort2 = 5985;
        private static readonly Logger logger = new Logger();

        /// <summary>
        /// Get all IPAddresses of current host
        /// </summary>
        /// <returns>An array of IPAddresses of current host</returns>
        public static IPAddress[] GetHostIPAddresses()
        {
            List<IPAddress> list = new List<IPAddress>();
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                if(n.NetworkInterfaceType == NetworkInterfaceType.Loopback){
                    continue;
                }
                foreach(UnicastIPAddressInformation ip in n.GetIPProperties().UnicastAddresses){
                    if (ip.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        list.Add(ip.Address);
                    }
                }
            }
            logger.Info("size:{0}",list.Count);
            return list.ToArray();
        }
        /// <summary>
        /// Returns the first host address that is not the loopback text, or null when the host has
        /// no such IPv4 address.
        /// </summary>
        public static IPAddress GetHostIPAddress()
        {
            IPAddress result = null;
            IPAddress[] iPAddresses = GetHostIPAddresses();
            for (int i = 0; i < iPAddresses.Length; i++)
            {
                IPAddress iPAddress = iPAddresses[i];
                string address = iPAddress.ToString();
                if (string.Compare(address, NetworkUtil.LoopbackAddress) != 0)
                {
                    result = iPAddress;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Get all IPAddresses of current host
        /// </summary>
        /// <returns>An array of IPAddresses of current host</returns>
        public static IPAddress[] GetHostIPAddressFromDNS()
        {
            List<IPAddress> list = new List<IPAddress>();
            //get host info by machine name
            string hostName = Dns.GetHostName();
            // Resolution goes through DNS for the machine name, so the result can differ from the
            // interface list in GetHostIPAddresses.
            IPAddress[] addresses = Dns.GetHostAddresses(hostName);
            foreach(IPAddress ip in addresses){
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    string address = ip.ToString();
                    if (address != NetworkUtil.LoopbackAddress)
                    {
                        list.Add(ip);
                    }
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Attempts to establish a TCP connection using the IP address "address" and on port "port". The
        /// method returns a boolean value indicating success or failure in establishing a connection.
        /// </summary>
        /// <param name="address">IPAddress of which we want to probe into</param>
        /// <param name="port">The port to try for connection</param>
        /// <returns>Returns true if a connection is sucessfully established, false otherwise</returns>
        public static bool Probe(IPAddress address, int port)
        {
            bool result = false;
            // Any failure, including a refused connection, a timeout or a null address, is
            // reported as false rather than thrown.
            try
            {
                IPEndPoint endPoint = new IPEndPoint(address, port);
                TcpClient TCPClient = new TcpClient();
                TCPClient.Connect(endPoint);
                TCPClient.Close();
                result = true;
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Attempts to establish a TCP connection using the IP address "address" and on port "port". The
        /// method returns a boolean value indicating success or failure in establishing a connection.
        /// </summary>
        /// <param name="address">IP address of which we want to probe into</param>
        /// <param name="port">The port to try for connection</param>
        /// <returns>Returns true if a connection is sucessfully established, false otherwise</returns>
        public static bool Probe(string address, int port)
        {
            IPAddress ipaddress = null;
            // A string that does not parse as an IP address is treated as a host name; if that
            // lookup falls back to returning the name, the second Parse throws to the caller.
            try
            {
                ipaddress = IPAddress.Parse(address);
            }
            catch
            {
                ipaddress = IPAddress.Parse(GetIPByHostName(address));
            }
            return Probe(ipaddress, port);
        }

        /// <summary>
        /// Test connection for all ip addresses in the collection using the given port. The first ip address 
        /// which can connect to specified port will be returned.
        /// </summary>
        /// <param name="addresses">IP address need to be probed</param>
        /// <param name="port">The port to try for connection</param>
        /// <returns>IPAddress which is connectable at specified port</returns>
        public static IPAddress Probe(IEnumerable<IPAddress> addresses, int port)
        {
            IPAddress result = null;
            if (addresses != null)
            {
                // Addresses are tried in enumeration order and the first that accepts a connection
                // wins; null or no reachable address gives null.
                foreach (IPAddress ip in addresses)
                {
                    if (NetworkUtil.Probe(ip, port))
                    {
                        result = ip;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Check if a port is active. If the port cannot connect,
        /// check if the host is accessible by pining it with two methods:
        /// 1. ping host;
        /// 2. ping port
        /// An exception will be thrown if the host is not accessible.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <param name="bCheckPing"></param>
        /// <param name="psPort"></param>
        /// <returns></returns>
        public static bool CheckPortActive(string host, int port, bool bCheckPing, string psPort)
        {
            //test if string "host" is an IP address or a Host name
            string address = null;
            // Literal IPv4 and IPv6 addresses are used as given; only names go through DNS
            // resolution.
            if (!IsIPv4Address(host))
            {
                if (!IsIPv6Address(host))
                {
                    address = GetIPByHostName(host);
                }
                else
                {
                    address = host;
                }
            }
            else
            {
                address = host;
            }

            //check if we got the ip for host: the ip may not be accessable
            if (address != null)
            {
                // Resolution always yields a non-null value for a non-null host, because
                // GetIPByHostName falls back to the input.
                bool active = NetworkUtil.Probe(address, port);
                //if host:port cannot connect, try to check if host exist
                //or host is reachable without port
                if (!active)
                {
                    // The ping only decides whether to throw; when the host answers, the method
                    // still returns false for the closed port.
                    if (bCheckPing)
                    {
                        bool pingable = NetworkUtil.Ping(address, psPort);
                        if (!pingable)
                        {
                            throw new Exception("Cannot ping: " + host);
                        }
                    }
                }
                return active;
            }
            else
            {
                throw new ArgumentException("Cannot resolve: " + host, "host");
            }
        }

        /// <summary>
        /// Attempts to resolve the given Uri using DNS. If fails, try to append ip address in url
        /// </summary>
        /// <param name="url">The Uri that should be resolved</param>
        /// <returns>The fully qualified (with IP address) Uri</returns>
        public static string ResolveURL(string url)
        {
            string result = null;
            try
            {
                Uri uri = new Uri(url);
                string host = uri.Host;
                // The host is replaced by its resolved IPv4 text; any failure, including an
                // invalid URL, makes the result null.
                string ip = GetIPByHostName(host);
                if (!String.IsNullOrEmpty(ip))
                {
                    result = String.Format("{0}://{1}:{2}{3}", uri.Scheme, ip, uri.Port, uri.PathAndQuery);
                }
            }
            catch (Exception ex)
            {
                //ignore warning
            }
            return result;
        }

        public static string GetSubnetIP(string ip, string subnetMask)
        {
            string subnetIP = null;
            try
            {
                // The Address property holds IPv4 octets in network byte order, so a bitwise AND
                // applies the mask octet by octet.
                long ip2long = IPAddress.Parse(ip).Address & IPAddress.Parse(subnetMask).Address;
                subnetIP = new IPAddress(ip2long).ToString();
            }
            catch (System.Exception ex)
            {
                //ignore exception
            }
            return subnetIP;
        }

        /// <summary>
        /// Parse the whole uri to get only the host component
        /// </summary>
        /// <param name="singleNodeUri">Can be either the host name or the full Uri</param>
        /// <returns>The resolved host name</returns>
        public static string ParseHostName(string singleNodeUri)
        {
            // When the input is not a parsable URI the input itself is returned unchanged.
            string hostname = singleNodeUri;
            try
            {
                UriBuilder builder = new UriBuilder(singleNodeUri);
                hostname = builder.Host;
            }
            catch (Exception ex)
            {
                //ignore warning
            }
            return hostname;
        }

        /// <summary>
        /// Compares two URLS. They are considered to be the same if the hostname and port
        /// </summary>
        /// <param name="url1">The first URL</param>
        /// <param name="url2">The second URL</param>
        /// <returns>True if both URLS are equal, false otherwise</returns>
        public static bool AreSameHostAndPort(string url1, string url2)
        {
            if (url1 == null)
            {
                throw new ArgumentNullException("url1");
            }
            if (url2 == null)
            {
                throw new ArgumentNullException("url2");
            }

            bool result = false;

            // Bare IPv6 literals are bracketed first, because Uri cannot parse host:port when the
            // host itself contains colons.
            String fristUrl = GetIPv6CompatibleUri(url1);
            String secondUrl = GetIPv6CompatibleUri(url2);

            Uri uri1 = new Uri(fristUrl);
            Uri uri2 = new Uri(secondUrl);

            //check ports
            if (uri1.Port.Equals(uri2.Port))
            {
                //check whether hosts resolve to local machine
                result = IsLocalMachine(uri1.Host) && IsLocalMachine(uri2.Host);
                // Two different local aliases, such as "localhost" and the machine name, count as
                // the same host; otherwise host names must match ignoring case.
                result = result || uri1.Host.Equals(uri2.Host, StringComparison.InvariantCultureIgnoreCase);
            }

            return result;
        }

        /// <summary>
        /// Compares two URLS. They are considered to be the same if the scheme, hostname, port and path.
        /// </summary>
        /// <param name="url1">The first URL</param>
        /// <param name="url2">The second URL</param>
        /// <returns>True if both URLS are equal, false otherwise</returns>
        public static bool AreSameUri(string url1, string url2)
        {
            try
            {
                if (url1 == null)
                {
                    throw new ArgumentNullException("url1");
                }
                if (url2 == null)
                {
                    throw new ArgumentNullException("url2");
                }

                bool result = false;

                Uri uri1 = new Uri(url1);
                Uri uri2 = new Uri(url2);

                //compare scheme, hostname, port and path
                if (uri1.Scheme.Equals(uri2.Scheme, StringComparison.InvariantCultureIgnoreCase) &&
                    uri1.Port.Equals(uri2.Port))
                {
                    result = IsLocalMachine(uri1.Host) && IsLocalMachine(uri2.Host);
                    result = result || uri1.Host.Equals(uri2.Host, StringComparison.InvariantCultureIgnoreCase);

                    // Paths are compared with case sensitivity, unlike scheme and host.
                    result = result && uri1.AbsolutePath.Equals(uri2.AbsolutePath);
                }

                return result;
            }
            catch (Exception)
            {
                //return false if something goes wrong
                return false;
            }
        }

        /// <summary>
        /// Builds an Valdero URL using the specified host name and port number
        /// </summary>
        /// <param name="host">The host name (can be an IP address)</param>
        /// <param name="port">The TCP/IP port number</param>
        /// <returns>The Valdero URL corresponding to <paramref name="host"/>:<paramref name="port"/></returns>
        public static Uri BuildValderoUri(string host, int port)
        {
            //create Uri with host:port/Valdero
            UriBuilder builder = new UriBuilder("tcp", host, port, "Valdero");
            return builder.Uri;
        }

        /// <summary>
        /// Get the client uri from the current hostname using the scheme defined by the 
        /// indexserver URI.
        /// </summary>
        /// <param name="indexServerUri">The URI of a stable node from where the method
        /// can retrieve the machine name and port number</param>
        /// <returns></returns>
        public static string GetClientUri(string indexServerUri)
        {
            Uri uri = new Uri(indexServerUri);
            // Only the scheme is taken from the index server URI; the port and path are not
            // copied.
            UriBuilder builder = new UriBuilder(uri.Scheme, Dns.GetHostName());
            return builder.Uri.ToString();
        }

        /// <summary>
        /// Tests of a given host name or IP address is in the set of
        /// addresses associated to the local machine: loopback, hostname and
        /// local ip addresses
        /// </summary>
        /// <param name="hostOrIP">The host name or IP address to test</param>
        /// <exception cref="System.ArgumentNullException"/>
        /// <exception cref="System.ArgumentException"/>
        /// <returns>True if argument hostOrIP is associated with the local machine</returns>
        public static bool IsLocalMachine(string hostOrIP)
        {
            if (hostOrIP == null)
            {
                throw new ArgumentNullException("hostOrIP");
            }

            // A whitespace-only argument is rejected in the same way as an empty one.
            if (hostOrIP.Trim().Length == 0)
            {
                throw new ArgumentException("Argument hostOrIP cannot be empty");
            }

            bool result = false;
            bool checkedEqualsIPs = false;

            //try to resolve using hostname

            IPAddress[] addresses = Dns.GetHostAddresses(Dns.GetHostName());
            foreach (IPAddress ip in addresses)
            {
                if (hostOrIP.Equals(ip.ToString(), StringComparison.CurrentCultureIgnoreCase))
                {
                    checkedEqualsIPs = true;
                    break;
                }
            }

            result = checkedEqualsIPs ||
                     hostOrIP.Equals(Dns.GetHostName(), StringComparison.CurrentCultureIgnoreCase) ||
                     hostOrIP.Equals(Localhost, StringComparison.CurrentCultureIgnoreCase) ||
                     hostOrIP.Equals(LoopbackAddress, StringComparison.CurrentCultureIgnoreCase);

            return result;
        }

        /// <summary>
        /// Returns true if the specified host name or ip corresponds
        /// to the local address.
        /// </summary>
        /// <param name="ipOrHost">The hostname or ip to test</param>
        /// <returns>True if the specified name or ip corresponds
        /// to the local address</returns>
        public static bool IsLocalHost(string ipOrHost)
        {
            if (ipOrHost == LoopbackAddress || String.Compare(ipOrHost, Localhost, true) == 0)
            {
                return true;
            }
            else
            {
                // The input is wrapped in an http URI only to classify its host type; names and
                // IPv6 text are resolved to IPv4 before comparing.
                Uri uri = new Uri(string.Format(IsIPv6Address(ipOrHost) && !ipOrHost.StartsWith("[") ? "http://[{0}]/" : "http://{0}/", ipOrHost));
                if (uri.HostNameType != UriHostNameType.IPv4)
                {
                    ipOrHost = GetIPByHostName(ipOrHost);
                }
                bool isLocalhost = false;

                IPAddress[] localIPs = GetHostIPAddresses();
                for (int i = 0; i < localIPs.Length; i++)
                {
                    string address = localIPs[i].ToString();
                    isLocalhost = string.Compare(ipOrHost, address, true) == 0;
                    if (isLocalhost)
                    {
                        break;
                    }
                }
                return isLocalhost;
            }
        }

        /// <summary>
        /// Pings a host.
        /// </summary>
        /// <param name="host"></param>
        /// <param name="psPort"></param>
        /// <returns></returns>
        public static bool Ping(string host, string psPort)
        {
            bool pingable = false;
            // A non-numeric psPort makes Convert throw before any probe is made.
            int port = String.IsNullOrEmpty(psPort) ? 0 : Convert.ToInt32(psPort);
            // Without a port an ICMP echo is sent with a 120 ms timeout; with a port a TCP connect
            // is tried, and a refused connection throws instead of returning false.
            if (String.IsNullOrEmpty(psPort))
            {
                Ping pinger = new Ping();
                PingOptions options = new PingOptions();

                // Use the default Ttl value which is 128,
                // but change the fragmentation behavior.
                options.DontFragment = true;

                // Create a buffer of 32 bytes of data to be transmitted.
                string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
                byte[] buffer = Encoding.ASCII.GetBytes(data);
                int timeout1 = 120;
                PingReply reply = pinger.Send(host, timeout1, buffer, options);
                pingable = (reply.Status == IPStatus.Success);
            }
            else
            {
                TcpClient ping = new TcpClient();
                ping.Connect(host, port);
                if (ping.Connected == true)
                {
                    pingable = true;
                    ping.Close();
                }
            }
            return pingable;
        }

        public static string GetIPv6CompatibleUri(string url)
        {
            string ipv6CompatibleUri = url;
            try
            {
                // The host part is everything between "//" and the last '/', so the URL must end
                // with a path segment; otherwise Substring throws and the input is returned.
                String host = url.Substring(url.IndexOf("//") + 2, url.LastIndexOf('/') - url.IndexOf("//") - 2);
                string scheme = url.Substring(0, url.IndexOf(':'));
                string path = url.Substring(url.LastIndexOf('/') + 1);

                // A single colon is host:port; two or more imply an IPv6 host, with the last colon
                // taken as the port separator.
                if (host.IndexOf(':') != host.LastIndexOf(':'))//hostname include :, it's ipv6 compatable
                {
                    //compose ipv6 compatible uri
                    string hostValue = host.Substring(0, host.LastIndexOf(':'));
                    string portStr = host.Substring(host.LastIndexOf(':') + 1);

                    ipv6CompatibleUri = string.Format("{0}://[{1}]:{2}/{3}", scheme, hostValue, portStr, path);
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Uri " + url + " is not a valid uri");
            }

            return ipv6CompatibleUri;
        }

        /// <summary>
        /// Returns the last IPv4 address that has a mask on any interface, loopback included, as
        /// {address, mask}; when there is none, it returns an empty array.
        /// </summary>
        public static string[] GetIPAndSubnetMaskForLocalhost()
        {
            string[] ipAndSunMaskInfo = new String[] { };
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ip in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (!ip.Address.ToString().Contains(":"))
                    {
                        if(ip.IPv4Mask != null)
                        {
                            ipAndSunMaskInfo = new String[2];
                            ipAndSunMaskInfo[0] = ip.Address.ToString();
                            ipAndSunMaskInfo[1] = ip.IPv4Mask.ToString();
                        }
                    }
                }
            }
            return ipAndSunMaskInfo;
        }

        /// <summary>
        /// Method to resolve the IP address by a given full qualified hostname.
        /// </summary>
        /// This method uses the dns configuration to resolve the hostname. 
        /// <param name="hostname"></param>
        /// <returns></returns>
        public static string GetIPByHostName(string hostname)
        {
            string hostip = hostname;
            try
            {
                // Local names are mapped to an interface address so remote peers get a reachable
                // address instead of a loopback one.
                if (Localhost.Equals(hostip, StringComparison.InvariantCultureIgnoreCase) || LoopbackAddress.Equals(hostip))
                {
                    string[] ipAndSubnet = GetIPAndSubnetMaskForLocalhost();
                    IPAddress hostAddress = GetHostIPAddress();
                    if (ipAndSubnet != null && ipAndSubnet.Length > 0 && LoopbackAddress.Equals(ipAndSubnet[0]) && hostAddress != null)
                    {
                        ipAndSubnet = new String[] { hostAddress.ToString() };
                    }
                    if (ipAndSubnet != null && ipAndSubnet.Length > 0)
                    {
                        hostip = ipAndSubnet[0]; 
                    }
                }
                else
                {
                    IPAddress[] addresses = System.Net.Dns.GetHostEntry(hostname).AddressList;
                    foreach (IPAddress address in addresses)
                    {
                        //only find IPv4 Address.
                        if (!address.ToString().Contains(":"))
                        {
                            hostip = address.ToString();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Resolution failures are logged and the original hostname is returned, so callers
                // never get null for a non-null input.
                logger.Warn("DnS is not configured properly, use the given hostname");
            }

            return hostip;
        }

        /// <summary>
        /// Determines whether the given host(ip address) is IPv4 Address
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static bool IsIPv4Address(string host)
        {
            return IsValidAddress(host, AddressFamily.InterNetwork);
        }

        /// <summary>
        /// Determines whether the given host(ip address) is IPv6 Address
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static bool IsIPv6Address(string host)
        {
            return IsValidAddress(host, AddressFamily.InterNetworkV6);
        }

        /// <summary>
        /// Determines whether the given host(ip address) is specified AddressFamily Address
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        public static bool IsValidAddress(string host, AddressFamily family)
        {
            try
            {
                IPAddress theIP;
                // TryParse does not throw for bad text; null input gives false.
                return IPAddress.TryParse(host, out theIP) && theIP.AddressFamily == family;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
