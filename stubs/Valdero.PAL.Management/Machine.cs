// STAND-IN: the platform abstraction layer (PAL) that manages remote machines is not part of this
// source. This is the description of a machine to install the node daemon on, with the members
// the provisioning service (ProvisionMachine) sets.
using System.Collections;

namespace Valdero.PAL.Management.Model
{
    /// <summary>
    /// A machine provisioned from a resource pool, on which the node daemon is installed.
    /// </summary>
    public class Machine
    {
        /// <summary>
        /// Creates the description of the machine at the given address.
        /// </summary>
        public Machine(string address)
        {
            this.Address = address;
        }

        /// <summary>
        /// Gets or sets the platform name, e.g. "Public_Windows".
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Gets or sets the name of the pool the machine comes from.
        /// </summary>
        public string NamePool { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the pool item.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the public DNS name or remote shell URL.
        /// </summary>
        public string DNS { get; set; }

        /// <summary>
        /// Gets or sets the IP address.
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the host name.
        /// </summary>
        public string HostName { get; set; }

        /// <summary>
        /// Gets or sets the port of the remote shell.
        /// </summary>
        public int PowerShellPort { get; set; }

        /// <summary>
        /// Gets or sets the commands run after installation.
        /// </summary>
        public ArrayList InstallCommands { get; set; }

        /// <summary>
        /// Gets or sets the commands run before removal.
        /// </summary>
        public ArrayList UninstallCommands { get; set; }

        /// <summary>
        /// Gets or sets the cloud deployment name.
        /// </summary>
        public string Deployment { get; set; }

        /// <summary>
        /// Gets or sets the cloud name.
        /// </summary>
        public string CloudName { get; set; }

        /// <summary>
        /// Gets or sets the account used to log on to the machine.
        /// </summary>
        public UserAccount UserAccount { get; set; }

        /// <summary>
        /// Gets or sets the URI of the daemon on the machine.
        /// </summary>
        public string DaemonUri { get; set; }

        /// <summary>
        /// Gets or sets the IP address of the master the daemon joins.
        /// </summary>
        public string IPMaster { get; set; }
    }
}
