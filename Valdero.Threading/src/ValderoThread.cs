/*
 * Wraps a ThreadStart delegate as a work unit run remotely through a ThreadManager, with Start,
 * Abort and Join in the manner of a local thread. ThreadManager.StartWorkUnit wraps such units in
 * a ThreadSubmissionInfo, which reads TargetMethodInfo: the delegate's assembly, method name and
 * binding flags plus its serialized target. When status returns, UpdateWorkUnit calls
 * SetObjectInstance to copy fields from the returned target into the local one. Join only polls
 * State; it never changes it.
 */
#region Using Directives

using System;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using Valdero.Entity;

#endregion

namespace Valdero.Threading
{
    [Serializable]
    public sealed class ValderoThread : WorkUnit, ITargetMethodProvider
    {
        [NonSerialized] private const int ThreadJoinInterval = 200;
        /// <summary>
        /// Marked NonSerialized, so on a deserialized copy these are null and the members using
        /// them work only on the constructed instance.
        /// </summary>
        [NonSerialized] private RemoteMethodInfo remoteMethodInfo;
        [NonSerialized] private ThreadStart start;
        [NonSerialized] private ThreadManager manager;

        internal ThreadManager ThreadManager
        {
            get { return manager; }
            set { manager = value; }
        }

        internal Type TypeToWrap
        {
            get { return start.Method.DeclaringType; }
        }

        public bool IsAlive
        {
            get
            {
                // Any of these five states counts as not alive; every other state, such as
                // Submitted, counts as alive.
                if (State == WorkUnitState.Failed ||
                        State == WorkUnitState.Cancelled ||
                        State == WorkUnitState.Rejected ||
                        State == WorkUnitState.Unknown ||
                        State == WorkUnitState.Finished)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        public RemoteMethodInfo TargetMethodInfo
        {
            get
            {
                // Built once and cached, so the target is serialized at first access and later
                // changes to it are not sent. The parameter list is always empty because
                // ThreadStart takes no arguments.
                if (remoteMethodInfo == null)
                {
                    MethodInfo startMethod = start.Method;
                    string assemblyName = startMethod.DeclaringType.Assembly.FullName;
                    BindingFlags flags = ReflectionUtil.GetBindingFlags(startMethod);
                    byte[] objectInstance = IOUtil.Serialize(start.Target);
                    string targetMethod = startMethod.Name;
                    IList<byte[]> parameters = new List<byte[]>();

                    remoteMethodInfo =
                        new RemoteMethodInfo(assemblyName, objectInstance, flags, targetMethod, parameters);
                }

                return remoteMethodInfo;
            }
        }

        public object Target
        {
            get { return start.Target; }
        }

        public ValderoThread(ThreadStart start, ValderoApplication<ValderoThread, ThreadManager> application)
        {
            if (start == null) { throw new ArgumentNullException("start"); }
            // The delegate's target is serialized later, so its declaring type must be
            // serializable.
            if (!start.Method.DeclaringType.IsSerializable)
            {
                throw new ArgumentException("The type containing the specified delegate should be marked as Serializable");
            }
            if (application == null) { throw new ArgumentNullException("application"); }

            this.Id = Util.GetGloballyUniqueId();
            this.start = start;
            this.manager = application.ApplicationManager;
            this.ApplicationId = application.Id;
        }

        public void Start()
        {
            try
            {
                // Because IsAlive is false for Finished, Failed and similar states, a finished
                // thread may be started again.
                if (IsAlive)
                {
                    throw new InvalidOperationException("Cannot start a thread which is already in running state!");
                }
                
                State = WorkUnitState.Submitted;
                manager.SubmitWorkUnit(this);
            }
            catch
            {
                // Any failure, including the already-running check, leaves State as Unknown, so a
                // later Join throws ThreadStateException.
                State = WorkUnitState.Unknown;
                throw;
            }
        }

        public void Abort()
        {
            if (!this.IsAlive)
            {
                throw new InvalidOperationException(
                    String.Format("Abort is not permitted on a thread which is {0}", State));
            }
            manager.StopWorkUnit(this.Id);
        }

        public void Join()
        {
            // MinValue means no timeout: wait until a terminal state.
            Join(TimeSpan.MinValue);
        }

        public void Join(TimeSpan timeout)
        {
            if (State == WorkUnitState.Unknown) { throw new ThreadStateException("Illegal to join a thread when it is not started"); }
            // With a timeout, the deadline is checked only after each 200 ms sleep, so a 500 ms
            // timeout returns after the third sleep, about 600 ms. On timeout Join returns
            // silently, giving no sign that the thread is still running.
            DateTime endTime = DateTime.Now;
            if (timeout != TimeSpan.MinValue)
            {
                endTime = DateTime.Now.Add(timeout);
            }
            while (State != WorkUnitState.Finished &&
                State != WorkUnitState.Failed &&
                State != WorkUnitState.Rejected &&
                State != WorkUnitState.Cancelled)
            {
                Thread.Sleep(ThreadJoinInterval);
                if (timeout != TimeSpan.MinValue)
                {
                    if (DateTime.Now >= endTime) { return; }
                }

            }
        }

        internal void SetObjectInstance(byte[] objectInstance)
        {
            object rth = IOUtil.Deserialize(objectInstance);
            object th = start.Target;

            // The returned object must be of exactly the local target's type; a null or different
            // instance raises ArgumentException.
            if (rth != null && rth.GetType() == th.GetType())
            {
                FieldInfo[] fields = th.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                foreach (FieldInfo field in fields)
                {
                    // Static fields are included too. Fields marked NonSerialized and readonly
                    // fields keep their local values.
                    if (field.GetType().IsSerializable && !field.IsNotSerialized && !field.IsInitOnly)
                    {
                        // Each copy locks on the local target, so code that also locks on it sees
                        // whole field updates.
                        lock (th)
                        {
                            field.SetValue(th, field.GetValue(rth));
                        }
                    }
                }
            }
            else
            {
                throw new ArgumentException(string.Format("Invalid type for user object: {0}", th.GetType().Name), "objectInstance");
            }
        }
    }
}
