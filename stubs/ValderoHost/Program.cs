// STAND-IN: the container, the host program of a Valdero node, is not part of this source. This
// program does the host's part and no more: it reads the node configuration (012
// Valdero.Runtime.Configuration) and a file naming the services to host with their settings,
// fills the Valdero.Runtime.Container facade, publishes the node's message handler over .NET
// Remoting (in the secure channel when the configuration says SecureCommunications), hosts the
// membership catalogue and the licence service on a master (the catalogue refuses nodes past the
// licence) and sends the heartbeat of a worker to its index server, starts the services and stops
// them on exit.
//
//   mono ValderoHost.exe <node configuration> [<services file>, by default NAME.services.xml beside NAME.xml]
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using Valdero.Licensing;
using Valdero.Runtime.Common;
using Valdero.Runtime.Membership;
using Valdero.Security;
using Valdero.Security.Authentication;

namespace Valdero.Runtime.Hosting
{
    public static class Program
    {
        private static readonly Logger logger = new Logger();
        private static readonly ManualResetEvent exit = new ManualResetEvent(false);
        private static readonly List<IService> started = new List<IService>();
        private static StreamWriter logFile;
        private static Timer heartbeat;

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ValderoHost <node configuration> [<services file>]");
                return 2;
            }
            Configuration config = Configuration.GetConfiguration(args[0]);
            string servicesPath = args.Length > 1 ? args[1] : Path.ChangeExtension(args[0], null) + ".services.xml";
            StartLogging(config.Id + ".log");

            List<IService> services = CreateServices(ConfigurationBase.FromFile(servicesPath));
            bool isMaster = (config.NodeType & NodeType.Master) == NodeType.Master;
            MembershipCatalogue catalogue = null;
            if (isMaster)
            {
                LicenseService license = new LicenseService();
                catalogue = new MembershipCatalogue();
                catalogue.HeartbeatInterval = config.HeartbeatInterval;
                catalogue.MaxWorkerNodes = license.GetMaxWorkerNodes();
                services.Insert(0, license);
                services.Insert(0, catalogue);
            }
            NodeInfo node = CreateNodeInfo(config, services);
            Container.NodeInfo = node;
            foreach (IService service in services)
            {
                Container.AddService(service);
            }

            MessageDispatcher.LogMessages = config.LogMessages;
            if (config.SecureCommunications)
            {
                SecureChannel(Container.SecurityManager.Properties["SharedAuthenticationKey"]);
            }
            // Mono refuses Remoting's ensureSecurity on a tcp channel; the secure channel above encrypts.
            MessageDispatcher.Configure(config.SecureCommunications && Type.GetType("Mono.Runtime") == null, node.Uri);
            MessageDispatcher.MessageStore = new InMemoryMessageStore();
            Publish(node);

            foreach (IService service in services)
            {
                service.Start();
                started.Add(service);
                if (service == catalogue)
                {
                    catalogue.Save(node);
                    Container.BecomeActiveMaster();
                }
            }
            if (!String.IsNullOrEmpty(config.IndexServerUri) && !isMaster)
            {
                heartbeat = new Timer(SendHeartbeat, config, 0, config.HeartbeatInterval);
            }
            logger.Info("Container: node {0} is up at {1} with {2}.", node.Id, node.Uri, String.Join(", ", node.GetServices()));

            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e) { e.Cancel = true; exit.Set(); };
            exit.WaitOne();
            Shutdown();
            return 0;
        }

        /// <summary>
        /// Turns the secure channel on: every message travels encrypted by AES under the shared key
        /// (Base64 of 16, 24 or 32 bytes) with a MAC made under the same key.
        /// </summary>
        private static void SecureChannel(string sharedKey)
        {
            byte[] key = Convert.FromBase64String(sharedKey);
            AESChannelEncryptorFactory factory = new AESChannelEncryptorFactory();
            factory.Key = key;
            ChannelEncryptorFactory.DefaultChannelEncryptorFactory = factory;
            MACAuthenticator.SharedKey = key;
            SecureChannelHandler.SecureChannelEnabled = true;
            MessageDispatcher.AuthenticationType = AuthenticationType.SharedSecretKey;
        }

        /// <summary>
        /// Creates the services the file names in its group "Services": a group a service, named
        /// as the service, made as <see cref="Create"/> says. The properties of the file's group
        /// "Security", if there is one, are the container's security settings.
        /// </summary>
        private static List<IService> CreateServices(ConfigurationBase servicesConfig)
        {
            List<IService> services = new List<IService>();
            PropertyGroup security = servicesConfig["Security"];
            if (security != null)
            {
                foreach (Property setting in security.Properties)
                {
                    Container.SecurityManager.Properties[setting.Name] = setting.Value;
                }
            }
            foreach (PropertyGroup group in servicesConfig["Services"].Groups)
            {
                IService service = (IService)Create(group);
                service.Name = group.Name;
                services.Add(service);
            }
            return services;
        }

        /// <summary>
        /// Creates the object of the group's property "Type"; its other properties set the
        /// object's properties of the same name (a type name for a property of a class or
        /// interface type), and a nested group sets the property of its name to the object made
        /// from that group in the same way, or, for a list property with no setter, adds to the
        /// list the objects made from its own groups. A type with no parameterless constructor
        /// is made by the constructor taking the objects made from its nested groups, in order.
        /// </summary>
        private static object Create(PropertyGroup group)
        {
            Type type = Type.GetType(group["Type"], true);
            List<PropertyGroup> groups = new List<PropertyGroup>(group.Groups);
            bool byConstructor = type.GetConstructor(Type.EmptyTypes) == null;
            object instance = byConstructor ? Activator.CreateInstance(type, groups.ConvertAll(Create).ToArray()) : Activator.CreateInstance(type);
            foreach (Property setting in group.Properties)
            {
                if (setting.Name != "Type")
                {
                    PropertyInfo property = type.GetProperty(setting.Name);
                    property.SetValue(instance, ToValue(property.PropertyType, setting.Value), null);
                }
            }
            foreach (PropertyGroup setting in byConstructor ? new List<PropertyGroup>() : groups)
            {
                PropertyInfo property = type.GetProperty(setting.Name);
                if (property.CanWrite)
                {
                    property.SetValue(instance, Create(setting), null);
                }
                else
                {
                    foreach (PropertyGroup item in setting.Groups)
                    {
                        ((IList)property.GetValue(instance, null)).Add(Create(item));
                    }
                }
            }
            return instance;
        }

        private static object ToValue(Type type, string value)
        {
            if (type == typeof(string))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            return Activator.CreateInstance(Type.GetType(value, true));
        }

        private static NodeInfo CreateNodeInfo(Configuration config, List<IService> services)
        {
            string host = String.IsNullOrEmpty(config.PublicIP) ? Dns.GetHostName() : config.PublicIP;
            string[] names = services.ConvertAll(s => s.Name).ToArray();
            NodeInfo node = new NodeInfo(config.Id, String.Format("tcp://{0}:{1}/Valdero", host, config.Port), host,
                config.Port, names, GetCpuSpeed(), 0, 0, ProcessorArchitecture.MSIL, Environment.OSVersion.Platform.ToString(),
                Environment.OSVersion.VersionString, Environment.ProcessorCount);
            new FixedIPPropertiesResolver { IP = host }.Resolve(node);
            node.Queue = config.Queue;
            node.NodeType = config.NodeType;
            node.Cost = config.Cost;
            node.Name = config.Name;
            node.IndexServers = config.IndexServers;
            if (!String.IsNullOrEmpty(config.Groups))
            {
                node.Groups = config.GroupSet;
            }
            return node;
        }

        /// <summary>
        /// Gets the clock rate of this machine's processor in GHz, from /proc/cpuinfo where there is one.
        /// </summary>
        private static double GetCpuSpeed()
        {
            if (File.Exists("/proc/cpuinfo"))
            {
                foreach (string line in File.ReadAllLines("/proc/cpuinfo"))
                {
                    if (line.StartsWith("cpu MHz"))
                    {
                        return Double.Parse(line.Substring(line.IndexOf(':') + 1), CultureInfo.InvariantCulture) / 1000.0;
                    }
                }
            }
            return 1.0;
        }

        /// <summary>
        /// Publishes the node's message handler at tcp://host:port/Valdero.
        /// </summary>
        private static void Publish(NodeInfo node)
        {
            IDictionary properties = new Hashtable();
            properties["name"] = "valdero-server";
            properties["port"] = node.Port;
            properties["bindTo"] = node.Host;
            BinaryServerFormatterSinkProvider formatter = new BinaryServerFormatterSinkProvider();
            formatter.TypeFilterLevel = TypeFilterLevel.Full;
            ChannelServices.RegisterChannel(new TcpServerChannel(properties, formatter), false);
            RemotingServices.Marshal(new ContainerMessageHandler(), "Valdero", typeof(IMessageHandler));
        }

        /// <summary>
        /// Registers this node with its index server, the master's membership catalogue.
        /// </summary>
        private static void SendHeartbeat(object state)
        {
            Configuration config = (Configuration)state;
            Container.NodeInfo.LastPingTime = DateTime.Now;
            MemberInfoMessage message = new MemberInfoMessage(Constants.MembershipCatalogue, new NodeInfo[] { Container.NodeInfo });
            Message reply = MessageDispatcher.SendMessage(Container.NodeInfo.Uri, config.IndexServerUri, message);
            if (reply is Valdero.Entity.ErrorMessage)
            {
                logger.Warn("Container: the index server " + config.IndexServerUri + " did not take the heartbeat.");
            }
        }

        private static void StartLogging(string path)
        {
            logFile = new StreamWriter(path, true);
            logFile.AutoFlush = true;
            Logger.LogEvent += delegate(object sender, LogEventArgs e)
            {
                string line = String.Format("{0:HH:mm:ss.fff} {1} {2}{3}", e.Time, e.Level, e.Message,
                    e.Exception == null ? String.Empty : " " + e.Exception);
                Console.WriteLine(line);
                lock (logFile)
                {
                    logFile.WriteLine(line);
                }
            };
            Logger.Start();
        }

        private static void Shutdown()
        {
            if (heartbeat != null)
            {
                heartbeat.Dispose();
            }
            for (int i = started.Count - 1; i >= 0; i--)
            {
                try
                {
                    started[i].Stop();
                }
                catch (Exception ex)
                {
                    logger.Error("Container: cannot stop " + started[i].Name, ex);
                }
            }
            Logger.Stop();
            Environment.Exit(0);
        }
    }
}
