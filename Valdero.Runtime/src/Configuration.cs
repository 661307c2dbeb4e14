/*
 * Holds a node's runtime settings, loads them from an XML file into one static instance, and
 * writes them back. GetConfiguration deserializes the file with XmlSerializer and stores the
 * result in the static field that Current returns. On any load error it builds defaults, saves
 * them to a path derived from the assembly file name, and keeps them. Either way, it fills an
 * empty Id with host name and port. GetNewConfiguration only builds defaults and leaves Current
 * untouched.
 */
using System;
using System.Collections;
using System.IO;
using Valdero.Entity;
using System.Reflection;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
namespace Valdero.Runtime {
	[Serializable]
	public class Configuration {
		public const string VALDERO_CFG_XML = "Valdero.cfg.xml";
		public const int DefaultHeartbeatInterval = 15000;
        public const int MaxBackOffInterval = 15000;
        public const string DefaultChannelType = "tcp";
		[NonSerialized]
		private static readonly Logger logger = new Logger();
        [NonSerialized]
		private static Configuration current;  
		private string id;
		private int heartbeatInterval;
		private bool secureCommunications;
		private string nodeUri;
		private string channelType;
		private string backupIndexServerUri;
		private string indexServerUri;
		private int port = 9090;
		private NodeType _nodeType = NodeType.Free;
		private bool logMessages;
		private string groups;
		private string name;
		private string groupDelimeter = ",";
		private int queueSize = 0;
		private string publicIP;
		private Software[] installedSoftware = new Software[0];
		/// <summary>
		/// Null by default, unlike installedSoftware, which starts as an empty array, so callers
		/// must check it before iterating.
		/// </summary>
		private string[] indexServers;
		private double _costPerHour = 0;
		/// <summary>
		/// Private, so outside code obtains instances only through GetNewConfiguration or
		/// GetConfiguration.
		/// </summary>
		private Configuration() {
			channelType = DefaultChannelType;
			port = 9090;
			UriBuilder ub = new UriBuilder(channelType, Dns.GetHostName(), port, "Valdero");
			name = Dns.GetHostName();
			heartbeatInterval = DefaultHeartbeatInterval;
			secureCommunications = false;
			logMessages = false;
			_nodeType = NodeType.Free;
		}
		public string Id {
			get {
				return id;
			}
			set {
				id = value;
			}
		}
		public int HeartbeatInterval {
			get {
				return heartbeatInterval;
			}
			set {
				heartbeatInterval = value;
			}
		}
		public bool SecureCommunications {
			get {
				return secureCommunications;
			}
			set {
				secureCommunications = value;
			}
		}
		public string NodeUri {
			get {
				return nodeUri;
			}
			set {
				nodeUri = value;
			}
		}
		public string ChannelType {
			get {
				return channelType;
			}
			set {
				channelType = value;
			}
		}
		public int Port {
			get {
				return port;
			}
			set {
				port = value;
			}
		}
		public string IndexServerUri {
			get {
				return indexServerUri;
			}
			set {
				indexServerUri = value;
			}
		}
		public NodeType NodeType {
			get {
				return _nodeType;
			}
			set {
				_nodeType = value;
			}
		}
		public bool LogMessages {
			get {
				return logMessages;
			}
			set {
				logMessages = value;
			}
		}
		public string Groups {
			get {
				return groups;
			}
			set {
				groups = value;
			}
		}
		public string Name {
			get {
				return name;
			}
			set {
				name = value;
			}
		}
		public string PublicIP {
			get {
				return publicIP;
			}
			set {
				publicIP = value;
			}
		}
		public string GroupDelimeter {
			get {
				return groupDelimeter;
			}
			set {
				groupDelimeter = value;
			}
		}
		/// <summary>
		/// Read-only, so XmlSerializer does not write it. It splits groups on only the first
		/// character of GroupDelimeter and drops empty pieces; for example, "a,,b" with "," gives a
		/// and b. A non-empty groups with an empty delimiter makes groupDelimeter[0] throw
		/// IndexOutOfRangeException.
		/// </summary>
		public string[] GroupSet {
			get {
				if(string.IsNullOrEmpty(groups)) {
					return new string[0];
				} else {
					return groups.Split(new char[] {groupDelimeter[0]}, StringSplitOptions.RemoveEmptyEntries);
				}
			}
		}
        public int Queue
        {
            get { return queueSize; }
            set { queueSize = value; }
        }
        [XmlArray("SoftwareAppliances")]
		[XmlArrayItem("Software")]
		public Software[] SoftwareAppliances {
			get {
				return installedSoftware;
			}
			set {
				installedSoftware = value;
			}
		}
		[XmlArray("IndexServers")]
		[XmlArrayItem("IndexServerUri")]
		public string[] IndexServers {
			get {
				return indexServers;
			}
			set {
				indexServers = value;
			}
		}
		public double Cost {
			get {
				return _costPerHour;
			}
			set {
				_costPerHour = value;
			}
		}
		/// <summary>
		/// Has no setter, so XmlSerializer leaves it out, and only GetConfiguration assigns the
		/// field behind it.
		/// </summary>
		public static Configuration Current {
			get {
				return current;
			}
		}
		public void Save() {
			Save(VALDERO_CFG_XML);
		}
		/// <summary>
		/// Creates the target directory first when the path names one; a bare file name such as
		/// VALDERO_CFG_XML is written to the current directory. FileMode.Create overwrites any
		/// existing file.
		/// </summary>
		public void Save(string path) {
			string dir = Path.GetDirectoryName(path);
			if(!string.IsNullOrEmpty(dir) && !Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}
			XmlSerializer ser = new XmlSerializer(this.GetType());
			using(FileStream fs = new FileStream(path, FileMode.Create)) {
				ser.Serialize(fs, this);
			}
		}
		/// <summary>
		/// Uses the same host-port format GetConfiguration applies to a missing Id; for example,
		/// host node1 and port 9090 give "node1-9090".
		/// </summary>
		public static string GetId(string host, int port) {
			return string.Format("{0}-{1}", host, port);
		}
		public static Configuration GetNewConfiguration() {
			return new Configuration();
		}
		public static Configuration GetConfiguration() {
			return GetConfiguration(VALDERO_CFG_XML);
		}
		public static Configuration GetConfiguration(string path)
		{
			Type type = typeof(Configuration);
			try {
				// FileShare.None blocks other opens of the file while it is read. Any failure in
				// opening or deserializing, such as a missing file or malformed XML, goes to the
				// catch block.
				using (FileStream fs = new FileStream(path,FileMode.Open, FileAccess.Read, FileShare.None)) {
					Stopwatch w = Stopwatch.StartNew();
					XmlSerializer ser = new XmlSerializer(type);
					logger.Debug("Configuration: [XmlSerialiser: " + w.Elapsed.Milliseconds + ", for loading type "+type.Name+"]");
					current = (Configuration)ser.Deserialize(fs);
				}
			}
			catch(Exception ex) {
				logger.Warn(string.Format("Configuration: Error loading configuration from {0} [Msg:{1}, Type:{2}], getting defaults.", path, ex.Message, ex.GetType().FullName), ex);
				current = new Configuration();
				// The default path is the assembly's file name plus ".config", so an assembly file
				// X.dll gives "X.dll.config", which is then passed to
				// ConfigurationBase.GetConfigFilePath.
				string defaultPath = string.Format("{0}.config", Path.GetFileName(type.Assembly.Location));
				defaultPath = Valdero.ConfigurationBase.GetConfigFilePath(defaultPath);
				// An exception from this save propagates out of GetConfiguration after current
				// already holds the defaults.
				current.Save(defaultPath);
				logger.Info("Configuration: Saving new configuration to: {0}", defaultPath);
			}
			// take care of necessary initialisations
			if (string.IsNullOrEmpty(current.Id)) {
				current.Id = string.Format("{0}-{1}", Dns.GetHostName(), current.Port);
			}
			return current;
		}
	}
}
