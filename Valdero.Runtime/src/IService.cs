/*
 * Declares the lifecycle contract for services and the status values they move through.
 */
using Valdero.Entity;
namespace Valdero.Runtime {
	public enum ServiceStatus {
		Unknown = 0, 
		Initialised, 
		Starting, 
		Running, 
		Stopping, 
		Stopped, 
		Pausing, 
		Paused, 
		Resuming,
		/// <summary>
		/// Has the same value as Stopped, so the two names compare equal.
		/// </summary>
		Stoped = Stopped
	}
	public interface IService {
        string Name { get; set; }
		ServiceStatus Status { get; }
		void Start();
		void Stop();
		void Pause();
		void Continue();
		Message HandleMessage(Message input);
	}
}
