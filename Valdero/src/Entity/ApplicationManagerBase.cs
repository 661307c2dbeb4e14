/*
 * Abstract base for application managers, holding the ApplicationData and Configuration that its
 * other members read. Initialize prepares logging and messaging and turns the workspace into a
 * full path. The QoS methods send messages to the scheduler URI from the configuration, using the
 * application's credential bytes as the token. The fire methods set state flags before raising the
 * Finished or Error events. ApplicationData must be set before Initialize, and Configuration
 * before the QoS calls.
 */
using System;
using System.Collections.Generic;

using Valdero.Entity;

using Logger = Valdero.Logger;

using System.IO;
using Valdero.Runtime.Common;
using Valdero.Runtime;
using Valdero.Data.Entity;
using Valdero.Runtime.Heartbeat;
using Valdero.Security;

namespace Valdero.Entity
{
	/// <summary>
	/// Subclasses must supply SubmitApplication and SchedulerService; the lifecycle hooks here do
	/// nothing unless overridden.
	/// </summary>
	public abstract class ApplicationManagerBase : IApplicationManager
	{
		protected static readonly Logger logger = new Logger();
		protected IList<ModuleDependency> dynamicDependencies = new List<ModuleDependency>();
        protected string localWorkUnitCacheStore = "PersistStore";

        public abstract void SubmitApplication();

        /// <summary>
        /// No range check is made, so zero or negative windows are stored as given.
        /// </summary>
        public int SubmissionWindow
        {
            get { return _submissionWindow; }
            set { _submissionWindow = value; }
        }

        /// <summary>
        /// Sent as the target service name in every QoS query and update message.
        /// </summary>
        public abstract string SchedulerService
        {
            get;
        }

        protected int SubmissionIterator
        {
            get { return _currentSubmissionIterator; }
            set { _currentSubmissionIterator = value; }
        }

        #region "Fields"
        /// <summary>
        /// The default window is 32767 units per submission.
        /// </summary>
        private int _submissionWindow = 32767;
        private int _currentSubmissionIterator = 0;
        protected ApplicationData applicationData = null;
        protected string WorkUnitCacheStore
        {
            get { return this.localWorkUnitCacheStore; }
            set { this.localWorkUnitCacheStore = value; }
        }

        #endregion

        #region "Property Members"

        public ApplicationData ApplicationData
        {
            get { return applicationData; }
            set { applicationData = value; }
        }

        protected Configuration configuration;
        public Configuration Configuration
        {
            get { return configuration; }
            set { configuration = value; }
        }

        #endregion

        #region Events
        public event EventHandler<ApplicationEventArgs> Finished;
        #endregion

        #region IApplicationManager Members

        public event EventHandler<ApplicationEventArgs> Error;

        /// <summary>
        /// The caller's list reference is stored, replacing the default list, so later changes the
        /// caller makes to it show here.
        /// </summary>
        public virtual void ProvideDynamicDependencies(IList<ModuleDependency> dynamicModuleDependencies)
        {
            this.dynamicDependencies = dynamicModuleDependencies;
        }

        public virtual void BindApplication(string appId)
        {
        }

        public virtual void UpdateApplication(ApplicationState state)
        {
            // This method has to be overridden by sub-class
        }

        /// <summary>
        /// A null applicationData throws NullReferenceException once the logger and dispatcher are
        /// already started.
        /// </summary>
        public virtual void Initialize()
        {
            Logger.Start();
            // The dispatcher must be configured before any SendMessage call.
            MessageDispatcher.Configure();

            // Expand eventual env variables in workspace
            string workspace = Util.ExpandVariables(applicationData.Workspace);

            // transform to full path if needed
            if (!Path.IsPathRooted(workspace))
            {
                // A relative path is resolved against the process's current directory, so "work"
                // run from C:\run becomes C:\run\work.
                workspace = Path.GetFullPath(workspace);
            }
            applicationData.Workspace = workspace;
        }

        public virtual void PauseApplication()
        {
        }

        public virtual void ResumeApplication()
        {
        }

        /// <summary>
        /// Returns null when there is no application data or no QoS; a reply of any other type
        /// returns the QoS unchanged.
        /// </summary>
        public QoS QueryQoSProperties(List<string> properties)
        {
            QoS result = null;
            try
            {
                if (applicationData != null && applicationData.QoS != null)
                {
                    result = applicationData.QoS;
                    QoSQueryMessage msg = new QoSQueryMessage(properties, applicationData.Id, this.SchedulerService);
                    msg.SecurityToken = this.applicationData.UserCredential;
                    Message response = MessageDispatcher.SendMessage(this.configuration.SchedulerUri, msg);
                    QoSUpdateMessage qosMsg = response as QoSUpdateMessage;
                    if (qosMsg != null)
                    {
                        // The reply updates the application's own QoS object in place.
                        result.SetProperties(qosMsg.QoSProperties);
                    }

                }
            }
            catch (Exception)
            {
                // On any failure the locally held QoS is returned without server values, and the
                // exception is swallowed.
                result = applicationData.QoS;
            }
            return result;
        }

        /// <summary>
        /// The reply is ignored, and unlike QueryQoSProperties, a send failure or a null
        /// configuration is thrown to the caller.
        /// </summary>
        public void UpdateQoSProperties(Dictionary<string, string> properties)
        {

            if (applicationData != null && applicationData.QoS != null)
            {
                QoSUpdateMessage msg = new QoSUpdateMessage(properties, applicationData.Id, this.SchedulerService);
                msg.SecurityToken = this.applicationData.UserCredential;
                MessageDispatcher.SendMessage(this.configuration.SchedulerUri, msg);
            }
        }

        public virtual void StopApplication()
        {
        }

        /// <summary>
        /// Stops the same static Logger that Initialize started.
        /// </summary>
        protected virtual void Shutdown()
        {
            Logger.Stop();
        }
        #endregion

        /// <summary>
        /// The state change is outside the try, so a null applicationData throws to the caller
        /// instead of being logged.
        /// </summary>
        protected void FireApplicationError(ApplicationEventArgs args)
        {
            // The Error bit is set before the handlers run, so they already see the failed state.
            applicationData.State |= ApplicationState.Error;

            try
            {
                if (Error != null)
                {
                    Error(this, args);
                }
            }
            catch (Exception e)
            {
                logger.Error("AppManager: error on Error event.", e);
            }
        }

        protected void FireApplicationFinished(ApplicationEventArgs args)
        {
            try
            {                
                // The finish time is computed as the creation time plus the duration; for example,
                // created 10:00 with a 5-minute duration gives 10:05.
                applicationData.FinishedDateTime = applicationData.CreatedDateTime.Add(args.Duration);
                // The flag is OR-ed in, so an Error bit set earlier is kept alongside Finished. If
                // the FinishedDateTime setter above throws, for example because a negative
                // duration puts the finish before the creation time, then this flag and the event
                // are both skipped and only the log entry is written.
                applicationData.State |= ApplicationState.Finished;
                
                if (Finished != null)
                {
                    Finished(this, args);
                }
            }
            catch (Exception e)
            {
                // Handler exceptions are logged rather than thrown, so the caller that raised the
                // event is not interrupted.
                logger.Error("AppManager: error on Finished event.", e);
            }
        }
	}
}
