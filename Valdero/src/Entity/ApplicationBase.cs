using System;
using System.Collections.Generic;
using System.Threading;

using Valdero.Data.Entity;
using Valdero.Security;

namespace Valdero.Entity
{
    // This is the analogous of the application on the server
    public class ApplicationBase<M> where M : IApplicationManager, new()
    {
        /// <summary>
        /// Polling interval, in milliseconds, used by InvokeAndWait.
        /// </summary>
        private const int SAFE_WAIT_PERIOD = 1000;
        #region *** Fields ***
        protected ApplicationData applicationData;

        protected ApplicationState state = ApplicationState.Unsubmitted;
        #endregion

        protected Configuration configuration;

        protected ApplicationBase()
        {
        }

        public string Home
        {
            get
            {
                if (applicationData != null)
                {
                    return applicationData.Home;
                }
                else return "";
            }
        }

        #region *** Base Constructors ***

        public ApplicationBase(Configuration configuration)
            : this("Application Description", configuration)
        {

        }

        public ApplicationBase(string displayName, Configuration configuration)
        {
            this.configuration = configuration;
            string appId = Guid.NewGuid().ToString();
            // The id is generated here rather than by ApplicationData, so it is known before the
            // manager is initialized.
            applicationData = new ApplicationData(appId, displayName, configuration.UserCredential);
            applicationData.Workspace = this.configuration.Workspace;
            applicationData.UseFileTransfer = this.configuration.UseFileTransfer;

            applicationData.Metadata = new PropertyGroup("Metadata");
            // Metadata is created before the manager is initialized, so Initialize can read the
            // storage buckets.
            applicationData.Metadata.Add(this.configuration.StorageBuckets);

            applicationData.LegacyRequirement = this.configuration.LegacyRequirement;
            applicationData.QoS = this.configuration.QoS;
            // This must run last, because the manager receives the fully populated
            // applicationData.
            InitApplicationManager();
        }
        #endregion

        /// <summary>
        /// Represents the current <see cref="ApplicationState"/> of this <see cref="ApplicationBase"/>
        /// .
        /// </summary>
        public ApplicationState State
        {
            get { return state; }
        }

        protected M manager;
        public M ApplicationManager
        {
            get { return manager; }
        }

        public event EventHandler<ApplicationEventArgs> ApplicationFinished;

        /// <summary>
        /// Tests whether this application has finished execution both for successful
        /// and failure termination.
        /// </summary>
        public bool Finished
        {
            // Finished is a flag bit, so Finished combined with Error also counts as finished.
            get { return (state & ApplicationState.Finished) > 0; }
        }

        /// <summary>
        /// This is the unique id of this application.
        /// </summary>
        public string Id
        {
            get { return applicationData.Id; }
        }

        /// <summary>
        /// This is the application display name which can be set by users.
        /// </summary>
        public string DisplayName
        {
            get { return applicationData.DisplayName; }
            set { applicationData.DisplayName = value; }
        }

        public void SubmitExecution()
        {
            // The state changes before submission, so shared file changes are already blocked if
            // SubmitApplication throws.
            state = ApplicationState.Running;
            manager.SubmitApplication();
        }

        public void StopExecution()
        {
            if ((state & ApplicationState.Finished) == 0)
            {
                manager.StopApplication();
                // The flag is OR-ed in, which keeps any Error bit set earlier.
                state |= ApplicationState.Finished;
            }
        }

        #region *** Shared files methods ***

        /// <summary>
        /// Shared files are put in this application workspace.
        /// This method assumes the shared file "is" a local file. 
        /// The data contained in file will be transfered as is to the cloud.
        /// </summary>
        /// <param name="file">Relative of full path to the file to be transfered</param>
        public virtual void AddSharedFile(string file)
        {
            FileData fd = new FileData(applicationData.Id, file, FileDataType.SHARED_FILE);
            AddSharedFile(fd);
        }

        /// <summary>
        /// This function allows to add a shared file. The difference with the version using 
        /// a string is that:
        /// 
        /// 1) You can also add files contained stored in remote repositories
        /// 2) We can know the ID of the file.
        /// 
        /// </summary>
        /// <param name="fileData"></param>
        public virtual void AddSharedFile(FileData fileData)
        {
            if (fileData == null)
            {
                throw new ArgumentNullException("fileData", "Cannot add null FileData instances to the shared files collection.");
            }

            // must be done for delete
            fileData.OwnerId = applicationData.Id;

            if (state == ApplicationState.Unsubmitted)
            {
                if (!applicationData.SharedFiles.Contains(fileData))
                {
                    applicationData.SharedFiles.Add(fileData);
                }
            }
            else
            {
                throw new InvalidOperationException("Shared files can only be added before the application submission!");
            }
        }

        /// <summary>
        /// Remove a previously defined shared file. The file must have been added
        /// with AddSharedFile(string).
        /// </summary>
        /// <param name="filePath"></param>
        public virtual void RemoveSharedFile(string filePath)
        {
            if (state == ApplicationState.Unsubmitted)
            {
                // The lookup relies on FileData equality, because the temporary instance has a
                // different type from the stored entry.
                FileData fd = new FileData(this.Id, filePath, FileDataType.TMP_SHARED_FILE);
                applicationData.SharedFiles.Remove(fd);
            }
            else
            {
                throw new InvalidOperationException("Shared files can only be removed before the application submission!");
            }
        }
        #endregion

        protected void OnApplicationFinished(object sender, ApplicationEventArgs e)
        {
            // Serializes state changes and handler calls between the Finished and Error events.
            lock (this)
            {
                if (e.Exception == null)
                {
                    state = ApplicationState.Finished;
                }
                else
                {
                    // An exception in the event args marks the application as both finished and
                    // failed.
                    state = ApplicationState.Finished | ApplicationState.Error;
                }

                if (ApplicationFinished != null)
                {
                    ApplicationFinished(this, e);
                }
            }            
        }

        /// <summary>
        /// This method is used to initialize the application manager.
        /// </summary>
        private void InitApplicationManager()
        {
            manager = new M();
            manager.Configuration = configuration;
            manager.Finished += new EventHandler<ApplicationEventArgs>(OnApplicationFinished);
            // Errors are routed to the same handler, so an error also ends the application.
            manager.Error += new EventHandler<ApplicationEventArgs>(OnApplicationFinished);
            manager.ApplicationData = applicationData;
            manager.Initialize();
            AfterApplicationManagerInit();
        }

        /// <summary>
        /// Overriden to initialize application specific resources.
        /// </summary>
        protected virtual void AfterApplicationManagerInit()
        {
        }

        public void InvokeAndWait()
        {
            this.InvokeAndWait(null);
        }

        public void InvokeAndWait(EventHandler<ApplicationEventArgs> handler)
        {
            if (handler != null)
            {
                this.ApplicationFinished += handler;
            }

            this.SubmitExecution();

            // Blocks until a Finished or Error event sets the Finished bit; if no event arrives,
            // this waits forever.
            while (!this.Finished)
            {
                Thread.Sleep(SAFE_WAIT_PERIOD);
            }
        }
    }
}
