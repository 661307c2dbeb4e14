using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Valdero.PAL
{
    /// <summary>
    /// Gives the hardware information of the local machine.
    /// </summary>
    public sealed class Hardware : IHardwareInfo
    {
        private static readonly Hardware instance = new Hardware();

        /// <summary>
        /// Gets the hardware information of this machine.
        /// </summary>
        public static IHardwareInfo Instance
        {
            get { return instance; }
        }

        private Hardware()
        {
        }

        /// <summary>
        /// Gets the MAC address of every adapter that has one, e.g. "00-1A-2B-3C-4D-5E". The license
        /// check turns the separators into ':' and compares case-sensitively.
        /// </summary>
        public IList<string> GetNetworkAdapterAddresses()
        {
            List<string> addresses = new List<string>();
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                byte[] bytes = adapter.GetPhysicalAddress().GetAddressBytes();
                if (bytes.Length > 0 && Array.Exists(bytes, b => b != 0))
                {
                    addresses.Add(BitConverter.ToString(bytes));
                }
            }
            return addresses;
        }
    }
}
