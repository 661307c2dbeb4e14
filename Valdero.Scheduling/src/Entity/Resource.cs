using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Valdero.Scheduling.Entity
{
    /// <summary>
    /// Represents the resource
    /// </summary>
    [Serializable]
    public class Resource
    {
        #region Private Fields

        /// <summary>
        /// Unique identifier of the resource
        /// </summary>
        private string id;

        /// <summary>
        /// Number of free slots available on the resource
        /// </summary>
        private int freeSlots;
        /// <summary>
        /// Number of max task the resource can accommodate simultaneously
        /// </summary>
        private int capacity;

        /// <summary>
        /// Clock rate in the units supplied by the caller; SchedulingHelper passes MaxCpuSpeed
        /// times 1000.
        /// </summary>
        private int clockRate;
        //hourly rate for resource
        private double hourlyRate = 0;
        // says if the resource is currently connected to the Valdero's services
        private bool bConnected = true;
        //time when the resource joined the scheduler
        private DateTime joinedTime = DateTime.MaxValue;


        /// <summary>
        /// List of the tasks assigned to this resource
        /// </summary>
        private List<Task> tasks;

        /// <summary>
        /// Used to indicate in which grid the resource belongs to
        /// </summary>
        private string[] groups = new string[0];
        #endregion

        /// <summary>
        /// Negative values are silently ignored and the previous rate is kept.
        /// </summary>
        public double CostPerHour
        {
            get { return hourlyRate; }
            set { if (value >= 0) hourlyRate = value; }
        }

        #region Constructors
        /// <summary>
        /// Constructor with Id only
        /// </summary>
        /// <param name="id">Identifier reuested for the resource</param>
        public Resource(String id) : this(id, 1, 1, 1000) { }
        /// <summary>
        /// Constructor with Id and clock rate
        /// </summary>
        /// <param name="id">identifier requested for the resource</param>
        /// <param name="clockRate">clock rate of the resource</param>
        public Resource(String id, int clockRate) : this(id, 1, 1, clockRate)
        {
        }

        /// <summary>
        /// Constructor with full parameters
        /// </summary>
        /// <param name="id">identifier requested for the resource</param>
        /// <param name="freeSlots">number of free slots available on the resource</param>
        /// <param name="capacity">capacity of the resource</param>
        /// <param name="clockRate">clock rate of the resource</param>
        public Resource(String id, int freeSlots, int capacity, int clockRate)
        {
            // Free slots and capacity are stored independently; nothing checks that freeSlots does
            // not exceed capacity or that either is positive.
            this.id = id;
            this.freeSlots = freeSlots;
            this.capacity = capacity;
            this.clockRate = clockRate;
            // Capacity is only the initial list size; the slot count, not the list, limits how
            // many tasks are held.
            this.tasks = new List<Task>(capacity);
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the identifier of the resource
        /// </summary>
        public string Id
        {
            get { return id; }
        }
        /// <summary>
        /// Gets/ sets a value indicating whether the resource is connected
        /// </summary>
        public bool IsConnected
        {
            get { return bConnected; }
            set { bConnected = value; }
        }
        /// <summary>
        /// Gets the number of free slots available on the resource
        /// </summary>
        public int FreeSlots
        {
            get { return freeSlots; }
        }

        /// <summary>
        /// Gets/Sets the time when the resource was connected to Valdero
        /// </summary>
        public DateTime JoinedDateTime
        {
            get { return joinedTime; }
            set { joinedTime = value; }
        }

        /// <summary>
        /// Gets the capacity of the resource
        /// </summary>
        public int Capacity
        {
            get { return capacity; }
        }

        /// <summary>
        /// Gets / Sets the CPU clock rate for the resource
        /// </summary>
        public int CPUclockRate
        {
            get { return clockRate; }
            set { clockRate = value; }
        }

        /// <summary>
        /// Gets the list of the tasks assigned to the resource
        /// </summary>
        public ReadOnlyCollection<Task> AssignedTasks
        {
            get
            {
                // Locks on this to match AddTask and RemoveTask; the returned wrapper is a live
                // view, so later changes show through it.
                lock (this)
                {
                    return tasks.AsReadOnly();
                }
            }
        }
        /// <summary>
        /// Null assignments are ignored so Groups is never null.
        /// </summary>
        public String[] Groups
        {
            get { return groups; }
            set { if (value != null) groups = value; }
        }
        #endregion
        
        /// <summary>
        /// Add a task to the resource. Note this method also updates the 
        /// free slots available on the resource
        /// </summary>
        public void AddTask(Task t)
        {
            // The slot check and the decrement must run under the same lock, otherwise two
            // concurrent adds could both see one free slot and overfill the resource.
            lock (this)
            {
                // avoid overloading the resource
                if (freeSlots > 0)
                {
                    tasks.Add(t);
                    freeSlots--;
                }
                else
                {
                    throw new InvalidOperationException("The resource " + id + " does not have a free slot");
                }
            }
        }

        /// <summary>
        /// Remove the task from the resource. Note this method also updates the 
        /// free slots available on the resource.
        /// </summary>
        public void RemoveTask(Task t)
        {
            // Slots are only returned for a task that was actually held, so removing the same or
            // an unknown task twice cannot inflate freeSlots. Removal matches by task Id through
            // Task.Equals.
            lock (this)
            {
                if (tasks.Remove(t))
                {
                    freeSlots++;
                }
            }
        }
        /// <summary>
        /// Equality is by Id; a resource whose Id is null equals nothing.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool equals = false;
            if (obj != null && obj is Resource)
            {
                Resource p = (Resource)obj;
                equals = p.Id != null && p.Id.Equals(Id);
            }
            return equals;
            
        }
        /// <summary>
        /// Throws NullReferenceException when Id is null.
        /// </summary>
        public override int GetHashCode()
        {
            return Id.GetHashCode();

        }
    }
}
