/*
 * Describes one executor manager for the scheduler: the URI it is reached at, fixed at
 * construction, and whether it can take a new task. It serializes itself through ISerializable,
 * writing and reading the two values under matching keys.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace Valdero.MapReduce.Protocol
{
    [Serializable]
    public class ExecManagerStatus : ISerializable
    {
        private readonly string managerUri;

        public string ManagerUri
        {
            get { return managerUri; }
        }

        /// <summary>
        /// False until a caller sets it, including right after construction from a URI.
        /// </summary>
        bool canAcceptNewTask = false;

        public bool CanAcceptNewTask
        {
            get { return canAcceptNewTask; }
            set { canAcceptNewTask = value; }
        }

        public ExecManagerStatus(string uri)
        {
            managerUri = uri;
        }

        public ExecManagerStatus(SerializationInfo info, StreamingContext context)
        {
            this.canAcceptNewTask = info.GetBoolean("canAcceptNewTask");
            this.managerUri = info.GetString("managerUri");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("canAcceptNewTask", this.canAcceptNewTask);
            info.AddValue("managerUri", managerUri);
        }
    }
}
