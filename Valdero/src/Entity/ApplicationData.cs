/*
 * Holds the state of one application as a serializable object: identity, display name, credential
 * bytes, shared files, work units, storage servers, timestamps and scheduling settings.
 * ApplicationBase builds one in its constructor, fills workspace, transfer flag, metadata,
 * requirement and QoS from its configuration, and hands it to its manager. Custom serialization
 * writes each field under a fixed key in GetObjectData, and the protected constructor reads the
 * same keys back, so the two must change together. Clone gives a partial copy.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Valdero.Security;
using Valdero.Runtime;
using Valdero.Data.Entity;
using ValderoSerialization = System.Runtime.Serialization;

using Valdero.Runtime.Common;

namespace Valdero.Entity
{
    /// <summary>
    /// This class represents the Business Object for an Application instance.
    /// Since persistence infrastructure stuffs are not required, the business object
    /// can be sent directly also through serialization.
    /// </summary>
    [Serializable]
    public class ApplicationData : ICloneable, ValderoSerialization.ISerializable
    {
        #region *** Serialized state ***
        protected string id;
        protected string displayName;
        /// <summary>
        /// Starts as an empty list tagged for shared files; ApplicationBase adds to it through
        /// SharedFiles.
        /// </summary>
        protected FileList sharedFiles = new FileList(FileDataType.SHARED_FILE);
        protected HostData mainServer;   // server at which the app HomeDir is
        protected string workspace;
        protected List<HostData> mirrorStorageServers = new List<HostData>();
        /// <summary>
        /// Kept as the byte form produced by the credential's ToByte, or null when no credential
        /// was given.
        /// </summary>
        protected byte[] userCredential;
        protected List<WorkUnit> workUnits = new List<WorkUnit>();
        protected System.DateTime createdDateTime = System.DateTime.MaxValue;
        private bool useFileTransfer = false;
        private ApplicationState state = ApplicationState.Unsubmitted;
        /// <summary>
        /// MaxValue marks an application that has not finished; the FinishedDateTime setter skips
        /// its ordering check for this value.
        /// </summary>
        private DateTime finishedDateTime = DateTime.MaxValue;

        /// <summary>
        /// Rebuilds an instance from the keys GetObjectData writes. Entries read with as become
        /// null if the stored value is null, so MirrorStorageServers can come back null here even
        /// though its setter never stores null.
        /// </summary>
        protected ApplicationData(ValderoSerialization.SerializationInfo info,
            ValderoSerialization.StreamingContext context)
        {
            this.id = info.GetString("id");
            this.displayName = info.GetString("displayName");
            this.state = (ApplicationState)info.GetValue("state", typeof(ApplicationState));
            this.createdDateTime = info.GetDateTime("createdDateTime");
            this.finishedDateTime = info.GetDateTime("finishedDateTime");
            this.workUnits = (List<WorkUnit>)info.GetValue("workUnits", typeof(List<WorkUnit>));
            this.useFileTransfer = info.GetBoolean("useFileTransfer");
            this.sharedFiles = (FileList)info.GetValue("sharedFiles", typeof(FileList));
            this.workspace = info.GetString("workspace");
            this.userCredential = info.GetValue("userCredential", typeof(byte[])) as byte[];
            this.mainServer = info.GetValue("mainServer", typeof(HostData)) as HostData;
            this.managerInfo = info.GetValue("managerInfo", typeof(ManagerInfo)) as ManagerInfo;            
            this.mirrorStorageServers = info.GetValue("mirrorStorageServers", typeof(List<HostData>)) as List<HostData>;
            // The requirement field is stored under the key legacyRequirement, matching the
            // property name rather than the field name.
            this.requirement = info.GetString("legacyRequirement");
            this.qos = (QoS)info.GetValue("qos", typeof(QoS));
            this.metadata = info.GetValue("metadata", typeof(PropertyGroup)) as PropertyGroup;
        }
        #endregion

        public ApplicationData()
            : this(null, "Application Description", null)
        {
        }

        public ApplicationData(string displayName)
            : this(null, displayName, null)
        {
        }

        public ApplicationData(ICredential userCredential)
            : this(null, "Application Description", userCredential)
        {
        }

        /// <summary>
        /// The other three constructors chain here. A null appId gets a new GUID, but an empty
        /// string is kept as given; an empty or null display name throws before any field is set.
        /// </summary>
        public ApplicationData(string appId, string displayName, ICredential userCredential)
        {
            if (appId == null )
            {
                appId = Guid.NewGuid().ToString();
            }

            if (String.IsNullOrEmpty(displayName))
            {
                throw new ArgumentNullException("displayName", "Application display name cannot be null or empty!");
            }

            this.id = appId;
            // Creation time is the local clock at construction, and the finish time is reset to
            // the unfinished marker so the two start consistent.
            this.createdDateTime = DateTime.Now;
            this.userCredential = userCredential != null ? userCredential.ToByte() : null;
            this.displayName = displayName;
            this.finishedDateTime = System.DateTime.MaxValue;
        }

        public string Home
        {
            // Joins display name and id with an underscore, e.g. display name Sim and id 42 give
            // Sim_42, so the value changes whenever DisplayName is set.
            get { return string.Format("{0}_{1}", displayName, id); }
        }

        public IList<FileData> SharedFiles
        {
            // Returns the live list, so ApplicationBase.AddSharedFile and RemoveSharedFile change
            // this object directly.
            get { return sharedFiles; }
        }

        public HostData MainStorageServer
        {
            get { return mainServer; }
            set { mainServer = value; }
        }

        public List<HostData> MirrorStorageServers
        {
            get { return mirrorStorageServers; }
            // A null assignment is replaced with a new empty list.
            set 
            {
                if (value != null)
                {
                    this.mirrorStorageServers = value;
                }
                else
                {
                    this.mirrorStorageServers = new List<HostData>();
                }
            }
        }

        public string Workspace
        {
            get { return workspace; }
            set { workspace = value; }
        }

        public byte[] UserCredential
        {
            get { return userCredential; }
            set { userCredential = value; }
        }

        public virtual string Id
        {
            get { return id; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("The application identifier cannot be null.", "id");
                }
                this.id = value;
            }
        }

        public virtual System.DateTime CreatedDateTime
        {
            get { return createdDateTime; }
            // The creation time may not be later than the finish time; while the finish time is
            // still MaxValue any value passes.
            set
            {
                if (value.CompareTo(finishedDateTime) > 0)
                {
                    throw new ArgumentException("The value provided is inconsistent with the value of the FinishedDateTime.", "CreatedDateTime");
                }
                this.createdDateTime = value;
            }
        }

        public virtual string DisplayName
        {
            get { return displayName; }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("displayName", "Application display name cannot be null or empty!");
                }
                this.displayName = value;
            }
        }

        private PropertyGroup metadata;

        public PropertyGroup Metadata
        {
            get { return this.metadata; }
            set { this.metadata = value; }
        }

        /// <summary>
        /// Gets or sets the collection of WorkUnit to be executed through this application.
        /// </summary>
        public virtual List<WorkUnit> WorkUnits
        {
            get { return this.workUnits; }
            set
            {
                // Assignment is allowed only while the current list is empty; this check runs
                // before the null check, so assigning null to a non-empty list raises
                // ArgumentException.
                if (this.workUnits.Count > 0)
                { 
                    throw new ArgumentException("Can't assign work units because the application already contains work units");
                }
                if (value == null)
                {
                    throw new ArgumentNullException("WorkUnits property cannot be null!", "WorkUnits");
                }
                this.workUnits = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the file transfer has to be made through the Valdero File Transfer service.
        /// </summary>
        public virtual bool UseFileTransfer
        {
            get { return useFileTransfer; }
            set { useFileTransfer = value; }
        }

        public virtual ApplicationState State
        {
            get { return state; }
            set { state = value; }
        }

        public virtual System.DateTime FinishedDateTime
        {
            get { return finishedDateTime; }
            set
            {
                // MaxValue is always accepted as the unfinished marker; any other value must not
                // be earlier than the creation time, e.g. created 10:00 and finished 09:59 throws.
                if (value != System.DateTime.MaxValue)
                {
                    if (createdDateTime.CompareTo(value) > 0)
                    {
                        throw new ArgumentException("The value provided is inconsistent with the value of the CreatedDateTime.", "FinishedDateTime");
                    }
                }

                this.finishedDateTime = value;
            }
        }

        private string requirement;
        public string LegacyRequirement
        {
            get { return requirement; }
            set { requirement = value; }
        }

        private QoS qos = null;
        public QoS QoS
        {
            get { return qos; }
            set { this.qos = value; }
        }

        private ManagerInfo managerInfo;
        public ManagerInfo ManagerInfo
        {
            get { return managerInfo; }
            set { managerInfo = value; }
        }

        public void DeleteWorkUnit(WorkUnit unit)
        {
            // Removes the first entry equal to unit; a unit not in the list leaves it unchanged.
            this.workUnits.Remove(unit);
        }

        public void AddWorkUnit( WorkUnit unit )
        {
            // Units already present by List.Contains are skipped, so a duplicate keeps its
            // existing ApplicationId; a new unit is stamped with this application's id before it
            // is added.
            if (!this.workUnits.Contains(unit))
            {
                unit.ApplicationId = id;
                workUnits.Add(unit);
            }
        }

        public object Clone()
        {
            // Starts from the parameterless constructor, which gives a new GUID and the current
            // time, then overwrites id, creation time and settings from this instance. The
            // shared-file list and credential array are shared by reference, not copied; fields
            // not assigned keep the new instance's defaults.
            ApplicationData clone = new ApplicationData();
            clone.createdDateTime = createdDateTime;
            clone.id = id;
            clone.displayName = displayName;
            clone.state = state;
            clone.useFileTransfer = useFileTransfer;
            clone.userCredential = userCredential;
            clone.workspace = workspace;
            clone.createdDateTime = createdDateTime;
            clone.sharedFiles = sharedFiles;
            clone.requirement = requirement;
            clone.QoS = this.QoS;
            // leave WorkUnits to current applications list
            // leave servers to empty
            return clone;
        }
        #region *** ISerializable ***
		public void GetObjectData(ValderoSerialization.SerializationInfo info, ValderoSerialization.StreamingContext context)
		{
			// Each key written here is read by the serialization constructor; adding or renaming
			// one means changing both.
			info.AddValue("id", id);
			info.AddValue("displayName", displayName);
			info.AddValue("state", state);
			info.AddValue("createdDateTime", createdDateTime);
			info.AddValue("finishedDateTime", finishedDateTime);
			info.AddValue("workUnits", workUnits);
			info.AddValue("useFileTransfer", useFileTransfer);
			info.AddValue("sharedFiles", sharedFiles);
			info.AddValue("workspace", workspace);
			info.AddValue("userCredential", userCredential);			
			info.AddValue("mainServer", mainServer);
			info.AddValue("managerInfo", managerInfo);			
			info.AddValue("mirrorStorageServers", mirrorStorageServers);
			info.AddValue("legacyRequirement", requirement);
            info.AddValue("qos", this.QoS);
            info.AddValue("metadata", this.metadata);
		}
		#endregion
    }
}
