using System.Collections.Generic;

namespace Valdero.PAL
{
    /// <summary>
    /// Information about the hardware of this machine.
    /// </summary>
    public interface IHardwareInfo
    {
        /// <summary>
        /// Gets the physical addresses of the network adapters of this machine.
        /// </summary>
        /// <returns>One address per adapter, as upper-case hex bytes joined by '-'.</returns>
        IList<string> GetNetworkAdapterAddresses();
    }
}
