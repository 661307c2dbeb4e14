/*
 * Provisions a request on one resource pool and installs the resulting machines.
 * ProvisioningMachine asks the pool to provision the request, reads back the pool items recorded
 * under the request id, and builds one Machine per item from its address, credentials, PowerShell
 * URL, cloud and deployment names, plus the pool's install commands and container IP.
 * InstallMachines takes that list and writes each machine's daemon and repository settings into a
 * single shared configuration object. It then has a DaemonManager install that machine. Failures
 * in either method are rethrown wrapped in an Exception that names the pool.
 */
using System;
using System.Collections.Generic;
using Valdero.PAL.Management.Model;
using Valdero.PAL.Management.Service;

namespace Valdero.Runtime.Provisioning
{
    public class ProvisionMachine
    {
        /// <summary>
        /// Provisioning machines
        /// </summary>
        public static List<Machine> ProvisioningMachine(IResourcePool pool, Valdero.Provisioning.ProvisionRequest request)
        {
            List<Machine> machines = new List<Machine>();
            try
            {
                // Items are looked up by request id only after the pool has provisioned, so only
                // items the pool recorded under that id become machines; an empty item list gives
                // an empty result.
                pool.Provision(request);
                //get all machines related to the Request 
                List<ResourcePoolItem> resourcesPool = pool.GetItemsByRequestId(request.RequestId);
                foreach(ResourcePoolItem item_Instance in resourcesPool)
                {                    
                    Machine machine = null;
                    if (resourcesPool != null && resourcesPool.Count>0)
                    {
                        machine = new Machine(item_Instance.AccessIP);
                        machine.Platform = "Public_Windows";
                        machine.NamePool = pool.Name;
                        machine.Id = item_Instance.Id;
                        machine.DNS = item_Instance.PowerShellUrl;
                        machine.Address = item_Instance.AccessIP;
                        machine.HostName = item_Instance.AccessIP;
                        machine.PowerShellPort = Convert.ToInt32(item_Instance.PowerShellUrl.Split(':')[2]);
                        machine.InstallCommands = pool.Configuration.InstallCommands;
                        machine.UninstallCommands = pool.Configuration.UninstallCommands;
                        machine.Deployment = null;
                        machine.CloudName = null;
                        machine.CloudName = item_Instance.CloudName;
                        machine.Deployment = item_Instance.DeploymentName;
                        UserAccount crendentials = new UserAccount(item_Instance.User, item_Instance.Password);
                        machine.UserAccount = crendentials;
                        // Port 9000 here must agree with the Daemon.Port value written at
                        // installation.
                        machine.DaemonUri = "tcp://" + item_Instance.AccessIP + ":9000/daemon";
                        machine.IPMaster = pool.ContainerIP;
                        machines.Add(machine);
                    }                    
                }
            }
            catch(Exception e)
            {
                // Any failure after pool.Provision has returned, such as the port parsing above,
                // is wrapped the same way as a failure inside it.
                throw new Exception(string.Format("[{0}, {1}] - Error while provisioning request.", pool.Name, request.RequestId), e);
            }
            return machines;
        }
        /// <summary>
        /// installing machine
        /// </summary>
        public static void InstallMachines(List<Machine> machines, IResourcePool pool,Valdero.ConfigurationBase config,string location)
        {
            try
            {
                // The same config object is rewritten for every machine, so each Install call sees
                // the values set in its own iteration.
                foreach (Machine machine in machines)
                {                    
                    string home = "C:\\Program Files (x86)\\Zalsanor\\Valdero.4.0\\";
                    config.Home = home;
                    // When pool is null, the repository and FTP values are left over from the
                    // previous machine; the machine's own values are always written.
                    if (pool != null)
                    {                        
                        config.InstallationTotal = pool.Configuration.InstallationTotal;
                        config.FtpPassword = pool.Configuration.FtpPassword;
                        config.FtpUser = pool.Configuration.FtpUser;
                        config.FtpRepositoryServer = pool.Configuration.FtpRepositoryServer;
                        config.SetProperty("Repository.Location", pool.Configuration.FtpRepositoryServer, false);
                        config.SetProperty("Repository.Username", pool.Configuration.FtpUser, false);
                        config.SetProperty("Repository.Password", pool.Configuration.FtpPassword, false);
                    }
                    config.SetProperty("Daemon.IPMaster", machine.IPMaster, false);//PUBIP MASTER
                    config.SetProperty("Daemon.PublicDNS", machine.DNS, false);//machine DNS
                    config.SetProperty("Daemon.IsMaster", "false", false);
                    config.SetProperty("Daemon.PublicIP", machine.Address, false);//machine IP
                    config.SetProperty("Daemon.HomeDirectory", home, false);
                    config.SetProperty("Daemon.IP", machine.DaemonUri, false);
                    config.SetProperty("Daemon.Port", "9000", false);
                    config.SetProperty("Daemon.FreshInstall", (true).ToString(), false);
                    config.SetProperty("Daemon.EnableAutoUpdate", (false).ToString(), false);
                    config.SetProperty("Repository.Platform", machine.Platform, false);
                    // Install runs synchronously inside the loop, so machines are installed one
                    // after another in list order.
                    DaemonManager daemonManager = new DaemonManager();
                    daemonManager.Install(machine, config, location);
                }
            }
            catch (Exception ex)
            {
                // The loop stops at the first failing machine: machines before it stay installed
                // and those after it are not attempted.
                throw new Exception(string.Format("[{0}] - Error while installing machines.", pool.Name), ex);
            }
        }


    }
}
