/*
 * Gives services a shared lifecycle. Start, Stop, Pause and Continue check the current status and,
 * when the move is allowed, go through Wrap. Wrap sets a transitional status and calls the
 * matching abstract hook. It then sets the final status on success or restores the earlier one on
 * failure. Subclasses supply the four hooks and may override CreateClient so that HandleMessage
 * answers client requests with a ClientMessage rather than an ErrorMessage.
 */
using System;
using Valdero.Entity;
namespace Valdero.Runtime {
	public abstract class ServiceBase : IService {
		/// <summary>
		/// Static, so one logger serves every instance of every ServiceBase subclass.
		/// </summary>
		protected static readonly Logger logger = new Logger();
		protected PropertyGroup metadata;
		protected string name;
		protected ServiceStatus status = ServiceStatus.Unknown;
		protected delegate bool ServiceOperationCallback();
		public PropertyGroup Metadata {
			get {
				return metadata;
			}
			set {
				metadata = value;
			}
		}
		public string Name {
			get {
				return name;
			}
			set {
				if (string.IsNullOrEmpty(value)) {
					throw new ArgumentException("Cannot set a null or empty name for a service");
				}
				name = value;
			}
		}
		public ServiceStatus Status {
			get {
				return status;
			}
		}
		/// <summary>
		/// The default name is the concrete type's name; for example, a subclass named FooService
		/// starts with the name "FooService".
		/// </summary>
		public ServiceBase() {
			name = GetType().Name;
			metadata = new PropertyGroup("Metadata");
		}
		/// <summary>
		/// Allowed only from Initialised or Unknown, so Start does not restart a Stopped service;
		/// calls in any other state return without effect.
		/// </summary>
		public virtual void Start() {
			if (status == ServiceStatus.Initialised || status == ServiceStatus.Unknown)
				Wrap(ServiceStatus.Starting, ServiceStatus.Running, "{0} Service has been started.", "{0} Could not start the service.", new ServiceOperationCallback(DoStart));
		}
		public virtual void Stop() {
			if (status == ServiceStatus.Running)
				Wrap(ServiceStatus.Stopping, ServiceStatus.Stopped, "{0} Service has been stopped.", "{0} Could not stop the service.", new ServiceOperationCallback(DoStop));
		}
		public virtual void Pause() {
			if (status == ServiceStatus.Running)
				Wrap(ServiceStatus.Pausing, ServiceStatus.Paused, "{0} Service has been paused.", "{0} Could not pause the service.", new ServiceOperationCallback(DoPause));
		}
		/// <summary>
		/// Allowed only from Paused; in any other state the call does nothing.
		/// </summary>
		public virtual void Continue() {
			if (status == ServiceStatus.Paused)
				Wrap(ServiceStatus.Resuming, ServiceStatus.Running, "{0} Service has been resumed.", "{0} Could not resume the service.", new ServiceOperationCallback(DoContinue));
		}
		/// <summary>
		/// Only ClientMessage inputs get a response here; any other message yields null unless a
		/// subclass overrides this method.
		/// </summary>
		public virtual Message HandleMessage(Message input) {
			Message response = null;
			if (input is ClientMessage) {
				ClientMessage cmsg = (ClientMessage)input;
				response = HandleClientMessage(cmsg);
			}
			return response;
		}
		/// <summary>
		/// Status is switched to before ahead of the callback, so the hook sees, for example,
		/// Starting. On false, the status saved at entry is put back, so a failed Pause leaves the
		/// service Running. Each message template receives the type name as {0}.
		/// </summary>
		protected void Wrap(ServiceStatus before, ServiceStatus after, string okMessage, string failedMessage, ServiceOperationCallback callback) {
			ServiceStatus currentStatus = status;
			status = before;
			bool done = callback.Invoke();
			if (done) {
				status = after;
				logger.Info(okMessage, GetType().Name);
			}
			else {
				status = currentStatus;
				logger.Info(failedMessage, GetType().Name);
			}
		}
		protected abstract bool DoStart();
		protected abstract bool DoStop();
		protected abstract bool DoPause();
		protected abstract bool DoContinue();
		/// <summary>
		/// Returns a ClientMessage wrapping the client. When CreateClient returns null or throws,
		/// it returns an ErrorMessage built from this service's Name and the request's ClientName
		/// instead.
		/// </summary>
		protected virtual Message HandleClientMessage(ClientMessage msg) {
			Message response = null;
			try {
				IServiceClient client = CreateClient(msg);
				if (client != null) {
					response = new ClientMessage(client);
				}
				else {
					response = new ErrorMessage(Name, msg.ClientName, "This service does not support dynamic clients.");
				}
			}
			catch (Exception ex) {
				response = new ErrorMessage(Name, msg.ClientName, ex);
			}
			return response;
		}
		protected virtual IServiceClient CreateClient(ClientMessage msg) {
			return null;
		}
	}
}
