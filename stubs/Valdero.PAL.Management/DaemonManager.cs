// STAND-IN: the platform abstraction layer (PAL) installs the node daemon on remote machines over
// a remote shell. That cannot be had here: this DaemonManager reaches no machine and no network;
// it records (logs) each install request so the provisioning path runs to its end.
using Valdero.PAL.Management.Model;

namespace Valdero.PAL.Management.Service
{
    /// <summary>
    /// Installs the node daemon on machines; this stand-in only records the requests.
    /// </summary>
    public class DaemonManager
    {
        private static readonly Logger logger = new Logger();

        /// <summary>
        /// Records the install of the daemon on the machine, with the configuration it would get
        /// and the repository location of the installer. No machine is contacted.
        /// </summary>
        public void Install(Machine machine, ConfigurationBase config, string repositoryLocation)
        {
            logger.Info("DaemonManager (stand-in): install of the daemon on {0} at {1} (daemon {2}, home {3}) from {4} recorded; no machine contacted.",
                machine.Id, machine.Address, machine.DaemonUri, config.Home, repositoryLocation);
        }
    }
}
