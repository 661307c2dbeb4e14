/*
 * Describes a service by name, status, full type name and assembly identity. FromService takes a
 * snapshot of a live IService. The class implements ISerializable: GetObjectData writes the four
 * fields under fixed keys, and the serialization constructor reads them back.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;
namespace Valdero.Runtime {
	[Serializable]
	public class ServiceInfo : ISerializable {
		private readonly AssemblyName assembly;
		private readonly string fullTypeName;
		private readonly string name;
		private readonly ServiceStatus status;
		public AssemblyName Assembly {
			get {
				return assembly;
			}
		}
		public string FullTypeName {
			get {
				return fullTypeName;
			}
		}
		public string Name {
			get {
				return name;
			}
		}
		public ServiceStatus Status {
			get {
				return status;
			}
		}
		/// <summary>
		/// Name and type name must be non-empty and assembly non-null; status is not checked.
		/// </summary>
		public ServiceInfo(string name, ServiceStatus status, string fullTypeName, AssemblyName assembly) {
			if(string.IsNullOrEmpty(name))
				throw new ArgumentException("Service name cannot be a null or an empty string.", "name");
			if(string.IsNullOrEmpty(fullTypeName))
				throw new ArgumentException("Service type name cannot be a null or an empty string.", 
					"fullTypeName");
			if(assembly == null)
				throw new ArgumentNullException("assembly", "Assembly information cannot be null.");
			this.name = name;
			this.status = status;
			this.fullTypeName = fullTypeName;
			this.assembly = assembly;
		}
		/// <summary>
		/// The key strings here must match those written in GetObjectData, or deserializing data
		/// written by the other side fails. None of the public constructor's checks run on this
		/// path.
		/// </summary>
		public ServiceInfo(SerializationInfo info, StreamingContext context) {
			name = info.GetString("name");
			fullTypeName = info.GetString("fullTypeName");
			status = (ServiceStatus) info.GetValue("status", typeof(ServiceStatus));
			assembly = (AssemblyName) info.GetValue("assembly", typeof(AssemblyName));
		}
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("name", name);
			info.AddValue("status", status);
			info.AddValue("fullTypeName", fullTypeName);
			info.AddValue("assembly", assembly);
		}
		/// <summary>
		/// Status is read once, so the returned info does not follow the service's later status
		/// changes.
		/// </summary>
		public static ServiceInfo FromService(IService service) {
			if(service == null) 
				throw new ArgumentNullException("service");
			Type serviceType = service.GetType();
			AssemblyName assembly = serviceType.Assembly.GetName();
			ServiceInfo info = new ServiceInfo(service.Name, service.Status, serviceType.FullName, assembly);
			return info;			
		}
	}
}
