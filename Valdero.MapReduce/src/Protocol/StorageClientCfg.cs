using System;
using System.Runtime.Serialization;

namespace Valdero.MapReduce.Protocol
{
	/// <summary>
	/// Summary description for StorageConfig.
	/// </summary>
	[Serializable]
	public class StorageClientCfg : ISerializable
	{



		/// <summary>
		/// Selects between two setups: an FTP client configured by host and ports, or a built-in
		/// client configured by service names. The getters return only the fields of the active
		/// setup.
		/// </summary>
		private bool isBuiltIn;


		/// <summary>
		/// host name for FTP storate client
		/// </summary>
		private string metaHost;


		/// <summary>
		/// port number for FTP storage client
		/// </summary>
		private int metaPort;


		/// <summary>
		/// port for data transfers in case of FTP storage transfers
		/// </summary>
		private int localPort;



		/// <summary>
		/// name of the service where the container runs in case of
		/// builtin storage clients
		/// </summary>
		private string ownerUri;


		/// <summary>
		/// name of the service where the wrapper runs in case of builtin
		/// storage clients
		/// </summary>
		private string ownerService;


		/// <summary>
		/// name of the service the storage client will interact with
		/// in order to perform file operations
		/// </summary>
		private string targetService;



		public bool IsBuiltInStore
		{
			get{ return this.isBuiltIn; }
		}


		public string MetaHost
		{
			get{ 
				if(!this.isBuiltIn)
					return this.metaHost; 
				else	return null;
			}
		}


		public int MetaPort
		{
			get{ 
				// For a built-in store the port reads as -1, and MetaHost reads as null.
				if(!this.isBuiltIn)
					return this.metaPort; 
				else	return -1;
			}
		}


		public string OwnerUri
		{
			get{
				if(isBuiltIn)	return this.ownerUri; 
				else			return null;
			}
		}


		public string OwnerService
		{
			get{ 
				if(isBuiltIn)	return this.ownerService; 
				else			return null;
			}
		}


		public string TargetService
		{
			get{ 
				if(isBuiltIn)	return this.targetService; 
				else	return null;
			}
		}


		public StorageClientCfg(string metaHost, int metaPort, int localPort)
		{
			this.isBuiltIn = false;
			this.metaHost = metaHost;
			this.metaPort = metaPort;
			this.localPort = localPort;
		}


		public StorageClientCfg(string ownerUri, string ownerService, 
			string targetService)
		{
			this.isBuiltIn = true;
			this.ownerUri = ownerUri;
			this.ownerService = ownerService;
			this.targetService = targetService;
		}


		/// <summary>
		/// metaHost, metaPort and localPort are serialized only for a non-built-in config.
		/// </summary>
		public StorageClientCfg(SerializationInfo info, StreamingContext context)
		{
			this.ownerUri = info.GetString("ownerUri");
			this.ownerService = info.GetString("ownerService");
			this.targetService = info.GetString("targetService");
			this.isBuiltIn = info.GetBoolean("isBuiltIn");
			if(!this.isBuiltIn)
			{
				this.metaHost = info.GetString("metaHost");
				this.metaPort = info.GetInt32("metaPort");
				this.localPort = info.GetInt32("localPort");
			}
		}


		public virtual void GetObjectData(SerializationInfo info,
			StreamingContext context)
		{
			info.AddValue("ownerUri", this.ownerUri);
			info.AddValue("ownerService", this.ownerService);
			info.AddValue("targetService", this.targetService);
			info.AddValue("isBuiltIn", this.isBuiltIn);
			if(!this.isBuiltIn)
			{
				info.AddValue("metaHost", this.metaHost);
				info.AddValue("metaPort", this.metaPort);
				info.AddValue("localPort", this.localPort);
			}
		}
	}
}
