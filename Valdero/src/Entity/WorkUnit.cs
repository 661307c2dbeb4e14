using System;
using System.Collections.Generic;
using Valdero.Data.Entity;

namespace Valdero.Entity
{
    /// <summary>
    /// This class represents the highest level abastraction for a task within
    /// an Valdero execution context. It contains all the necessary information
    /// to submit, execute, and monitor a given task. WorkUnits are then wrapped in
    /// <see cref="Valdero.Entity.ApplicationBase{A}"/> instances.
    /// </summary>    
    [Serializable]
    public class WorkUnit
    {
        #region Private fields

        /// <summary>
        /// name stays null until it is set, because the setter rejects null and empty but the
        /// constructor never assigns it.
        /// </summary>
        private string name;
        private WorkUnitState state;
        private byte [] userCredential;
        /// <summary>
        /// The constructor replaces this empty default with a GUID, so Equals and GetHashCode never
        /// see a null id.
        /// </summary>
        private string id = "";
        private string nodeId;
        private string applicationId;
        private string reservationId;
        private ResubmitMode resubmitMode = ResubmitMode.INHERIT;
        private Exception exception;
        /// <summary>
        /// DateTime.MaxValue marks a time that has not been recorded yet, for all four timestamps.
        /// </summary>
        private DateTime submitTime = DateTime.MaxValue;
        private DateTime queuedTime = DateTime.MaxValue;
        private DateTime scheduledTime = DateTime.MaxValue;
        private DateTime completionTime = DateTime.MaxValue;
        private IList<FileData> inputs = new List<FileData>();
        private IList<FileData> outputs = new List<FileData>();
        /// <summary>
        /// The default upper bound is one minute: 0 hours, 1 minute, 0 seconds.
        /// </summary>
        private TimeSpan maximumRuntime = new TimeSpan(0, 1, 0);
        private Priority workPriority = Priority.Normal;
        private bool preemptableTag = false;

        #endregion

        #region Public properties
        /// <summary>
        /// Gets and sets the name of this work unit.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// This exception is thrown in case the given value is
        /// <see langword="null"/> or <see cref="string.Empty"/>.
        /// </exception>
        /// <returns>a string representing the human readable name
        /// of the work unit which will be used for accessing it.</returns>
        public virtual string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (String.IsNullOrEmpty (value))
                {
                    throw new ArgumentException("Property Name cannot be null or empty", "Name");
                }
                name = value;
            }
        }

        /// <summary>
        /// Gets and sets the current execution state of this work unit.
        /// </summary>
        /// <returns>one of the enuemration values of 
        /// <see cref="Valdero.Entity.WorkUnitState"/> denoting the internal
        /// execution state of the work unit while it resides within the 
        /// Valdero runtime environment.</returns>
        public WorkUnitState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        /// <summary>
        /// Gets or sets the user credential under which the work unit is to
        /// have be executed.
        /// </summary>
        /// <returns>array of bytes representing the serialized form of the
        /// credentials of the user who submitted the information.</returns>
        [Obsolete("The UserCredentials will not be used in the future")]
        public byte [] UserCredential
        {
            get
            {
                return userCredential;
            }
            set
            {
                userCredential = value;
            }
        }

        /// <summary>
        /// Gets or sets the unique identifier of the work unit.
        /// </summary>
        /// <returns>the unique identifier for the <see cref="WorkUnit"/> instance.</returns>
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Id Property", "Cannot set a null id");
                }
                id = value;
            }
        }

        /// <summary>
        /// Gets or sets the unique identifier of the node executing this work unit.
        /// </summary>
        /// <returns>&quot;The string which uniquely identifies the node which is
        /// executing the given work unit.&quot;</returns>
        public string NodeId
        {
            get
            {
                return nodeId;
            }
            set
            {
                nodeId = value;
            }
        }

        /// <summary>
        /// Gets and sets the unique uniqueIdentifier of the application instance
        /// this work unit belongs to.
        /// </summary>
        /// <returns>the application identifier generated by the scheduler within
        /// the Valdero environment upon the submission of the application instance
        /// containing this work unit.</returns>
        /// <exception cref="ArgumentNullException">
        /// This exception is thrown in case the given reference is a
        /// <see langword="null"/>.
        /// </exception>
        public string ApplicationId
        {
            get
            {
                return applicationId;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("The application identifier cannot be null!",
                                                    "ApplicationId");
                }
                applicationId = value;
            }
        }

        /// <summary>
        /// Gets or sets the ID of the reservation acquired for this
        /// work unit.
        /// </summary>
        public string ReservationId
        {
            get
            {
                return reservationId;
            }
            set
            {
                reservationId = value;
            }
        }

        /// <summary>
        /// Gets and sets the <see cref="Valdero.Entity.ResubmitMode"/> of this work unit.
        /// </summary>
        /// <returns>one of the enumberation constant values of
        /// <see cref="Valdero.Entity.ResubmitMode"/> denoting how to manage the
        /// the unit in case of error.</returns>
        public ResubmitMode ResubmitMode
        {
            get
            {
                return resubmitMode;
            }
            set
            {
                resubmitMode = value;
            }
        }

        /// <summary>
        /// Gets and sets the exception thrown while executing this work unit in Valdero.
        /// </summary>
        /// <returns>the exception occurred during the execution of this work unit.</returns>
        public Exception Exception
        {
            get
            {
                return exception;
            }
            set
            {
                exception = value;
            }
        }

        /// <summary>
        /// Gets and sets the real time at which this work unit has been submitted.
        /// The information is set by the <see cref="Valdero.Services.ISchedulerService"/>
        /// at the time of queueing.
        /// </summary>
        /// <returns>the time at which this work unit has been submitted to
        /// Valdero.</returns>
        public DateTime SubmissionTime
        {
            get 
            {
                return submitTime;
            }
            set 
            {
                submitTime = value;
            }
        }
        
        /// <summary>
        /// Gets and sets the real time at which this work unit has been queued
        /// within the Valdero runtime environment.
        /// </summary>
        /// <returns>the time at which this work unit went into
        /// <see cref="Valdero.Entity.WorkUnitState.Queued"/> state.</returns>
        public DateTime QueuedTime
        {
            get
            {
                return queuedTime;
            }
            set
            {
                queuedTime = value;
            }
        }

        /// <summary>
        /// Gets and sets the exact time at which this workunit has been
        /// scheduled by a scheduler service in Valdero.
        /// </summary>
        /// <returns>the time at which this work unit has been assigned to
        /// an execution node in the Valdero Cloud.</returns>
        public DateTime ScheduleTime
        {
            get
            {
                return scheduledTime;
            }
            set
            {
                scheduledTime = value;
            }
        }

        /// <summary>
        /// Gets and sets the time at which this work unit has been completed
        /// and returned.
        /// </summary>
        /// <returns>the completion time of the this work unit.</returns>
        public DateTime CompletionTime
        {
            get
            {
                return completionTime;
            }
            set
            {
                completionTime = value;
            }
        }

        /// <summary>
        /// Gets and sets the list of the input files used by this work unit.
        /// </summary>
        /// <returns>the list of input files required to execute the given 
        /// work unit.</returns>
        /// <exception cref="ArgumentNullException">
        /// This exception is thrown in case the given value is a <see langword="null"/> reference.
        /// </exception>
        public IList<FileData> InputFiles
        {
            get
            {
                return inputs;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("InputFiles cannot be null!", "InputFiles");
                }
                inputs = value;
            }
        }

        /// <summary>
        /// Gets and sets the list of the output files produced by this work unit.
        /// </summary>
        /// <returns>the list of output files produced during the execution of the
        /// given work unit.</returns>
        /// <exception cref="ArgumentNullException">
        /// This exception is thrown in case the given value is a <see langword="null"/> reference.
        /// </exception>
        public IList<FileData> OutputFiles
        {
            get
            {
                return outputs;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("OutputFiles cannot be null!", "OutputFiles");
                }
                outputs = value;
            }
        }

        /// <summary>
        /// Gets and sets the upper bound to the amount of time required by this work unit
        /// to overcome its execution.
        /// </summary>
        public TimeSpan MaximumExecutionTime
        {
            get
            {
                return maximumRuntime;
            }
            set
            {
                maximumRuntime = value;
            }
        }

        /// <summary>
        /// Gets and sets the Priority of this work unit.
        /// The higher the priority, the higher precedence this work unit
        /// will have in Valdero.
        /// </summary>
        /// <returns>the relative priority of this work unit with regard to other
        /// work units in the execution queue.</returns>
        public Priority Priority
        {
            get
            {
                return workPriority;
            }
            set
            {
                workPriority = value;
            }
        }
        
        /// <summary>
        /// Gets and sets if this work unit can be preempted or not. Operating system
        /// like preemption refers to the interruption of an executing task, with the 
        /// intention of starting or resuming some other task, and resuming the interrupted
        /// task at a later time.
        /// </summary>
        public bool Preemptable
        {
            get
            {
                return preemptableTag;
            }
            set
            {
                preemptableTag = value;
            }
        }

        #endregion

        /// <summary>
        /// Creates a new instance of the work unit with a unique identifier
        /// automatically generated.
        /// </summary>
        public WorkUnit()
        {
            // The identity used by Equals, GetHashCode and file ownership is fixed here. Changing
            // Id later breaks lookups of this unit in hashed collections.
            id = System.Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Adds a new file to this work unit.
        /// </summary>
        /// <param name="path">the path of the file.</param>
        /// <param name="type">the type of the file.</param>
        /// <param name="attributes">the file attributes.</param>
        public void AddFile(string path, FileDataType type, FileDataAttributes attributes)
        {
            // The owner id is taken from the current id. The overload below sets it again from Id
            // anyway.
            FileData fileData = new FileData(this.id, path, type, attributes);
            AddFile(fileData);
        }

        /// <summary>
        /// Attaches a file to this work unit.
        /// </summary>
        /// <param name="fileData">the file which is associated with this work unit.</param>
        public void AddFile(FileData fileData)
        {
            if (fileData != null)
            {
                // Passing a file here also changes its OwnerId, even when it turns out to be a
                // duplicate and is not added.
                fileData.OwnerId = this.Id;
                // Only FILE_INPUT goes to inputs, and every other FileDataType goes to outputs.
                // RemoveFile uses the same split, so the two stay symmetric.
                IList<FileData> collection = (fileData.Type == FileDataType.FILE_INPUT) ? inputs : outputs;
                // Duplicates are detected with FileData's own Equals, so a file appears at most
                // once in each list.
                if (!collection.Contains (fileData))
                {
                    collection.Add(fileData);
                }
            }
        }

        /// <summary>
        /// Removes a file from this work unit.
        /// </summary>
        /// <param name="path">the file path which is removed from this work
        /// unit.</param>
        /// <param name="type">the type of the file to remove.</param>
        public void RemoveFile(string path, FileDataType type)
        {
            // A temporary FileData is built only to match an existing entry through
            // FileData.Equals.
            FileData fileData = new FileData(this.id, path, type);
            RemoveFile(fileData);
        }

        /// <summary>
        /// Removes a file from this work unit.
        /// </summary>
        /// <param name="fileData">the file which is removed from this work
        /// unit.</param>
        public void RemoveFile(FileData fileData)
        {
            if (fileData != null)
            {
                IList<FileData> collection = (fileData.Type == FileDataType.FILE_INPUT) ? inputs : outputs;

                // Remove returns false when there is no match, and that result is ignored, so
                // removing an absent file is a no-op.
                collection.Remove(fileData);
            }
        }

        /// <summary>
        /// Checks for the equality of this work unit with another object.
        /// This method returns true only if the other object is not a <see langword="null"/>
        /// reference, it is a <see cref="WorkUnit"/> and its <see cref="Id"/>
        /// is equal to the identifier of this work unit.
        /// </summary>
        /// <param name="obj">the object to check the equality for.</param>
        /// <returns>true in case of equality otherwise false.</returns>
        public override bool Equals(object obj)
        {
            bool retVal = false;

            if (obj != null && obj is WorkUnit)
            {
                WorkUnit that = (WorkUnit) obj;
                // Equality depends on Id alone. Two units with the same id but different state
                // compare equal.
                retVal = (that.Id != null && that.Id.Equals(id));
            }
            
            return retVal;
        }
        
        /// <summary>
        /// Returns a hash code representing the uniqueness of this work unit.
        /// This methods uses the <see cref="Id"/> field as its unique identifier
        /// and it returns the hash code of it.
        /// </summary>
        /// <returns>a hash code for this <see cref="WorkUnit"/> object.</returns>
        public override int GetHashCode()
        {
            // This must agree with Equals. Both use only the id.
            return id.GetHashCode();
        }
    }
}
