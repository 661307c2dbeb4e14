/*
 * Snapshot of one node's workload: identifier, name and counts of active, queued, finished and
 * failed work units, plus a quarantine flag. Identifier and name are fixed at construction, while
 * the counters and the flag stay settable. Equality compares the identifier, the name and the four
 * counters but not the flag. The hash uses only identifier and name, and Clone yields an
 * independent copy that includes the flag.
 */
using System;
using System.Text;

namespace Valdero.Entity
{
    [Serializable]
    public class DynamicNodeInfo : ICloneable
    {
        private string nodeId = null;
        private string name = "";
        private long finishedWorkUnits = 0;
        private long failedWorkUnits = 0;
        private long activeWorkUnits = 0;
        private long queuedWorkUnits = 0;
        /// <summary>
        /// Not a constructor parameter; it starts false and changes only through Quarantine.
        /// </summary>
        private bool bQuarantine = false;

        public string NodeId
        {
            get { return this.nodeId; }
        }

        public string Name
        {
            get { return this.name; }
        }
        
        public long FinishedWorkUnits
        {
            get { return this.finishedWorkUnits; }
            set { this.finishedWorkUnits=value; }
        }

        public long FailedWorkUnits
        {
            get { return this.failedWorkUnits; }
            set { this.failedWorkUnits = value; }
        }

        public long ActiveWorkUnits
        {
            get { return this.activeWorkUnits; }
            set { this.activeWorkUnits = value; }
        }

        public long QueuedWorkUnits
        {
            get { return this.queuedWorkUnits; }
            set { this.queuedWorkUnits = value; }
        }

        public bool Quarantine
        {
            get { return bQuarantine; }
            set { bQuarantine = value; }
        }

        /// <summary>
        /// Parameter order is active, queued, finished, failed, which differs from the field order;
        /// Clone passes its values in this same order.
        /// </summary>
        public DynamicNodeInfo(string nodeId, string name, long activeWorkUnits, long queuedWorkUnits, long finishedWorkUnits, long failedWorkUnits)
        {
            this.nodeId=nodeId;
            this.name = name;
            this.activeWorkUnits = activeWorkUnits;
            this.queuedWorkUnits = queuedWorkUnits;
            this.failedWorkUnits = failedWorkUnits;
            this.finishedWorkUnits = finishedWorkUnits;
        }

        public override bool Equals(object obj)
        {
            bool equals = false;

            DynamicNodeInfo other = obj as DynamicNodeInfo;

            if (other == null)
            {
                return false;
            }

            // Quarantine is left out, so two snapshots that differ only in that flag are equal.
            // Strings compare by value with ==.
            equals = this.NodeId == other.NodeId;
            equals = equals && this.Name == other.Name;
            equals = equals && this.ActiveWorkUnits == other.ActiveWorkUnits;
            equals = equals && this.FailedWorkUnits == other.FailedWorkUnits;
            equals = equals && this.FinishedWorkUnits == other.FinishedWorkUnits;
            equals = equals && this.QueuedWorkUnits == other.QueuedWorkUnits;

            return equals;
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Produces a multi-line report with one labelled line per value; the quarantine flag
            // is not printed.
            builder.Append("Dynamic Node Info : ").AppendLine(this.NodeId);
            builder.Append(" Name   : ").AppendLine(this.Name);
            builder.Append(" Active : ").AppendLine(this.ActiveWorkUnits.ToString());
            builder.Append(" Done   : ").AppendLine(this.FinishedWorkUnits.ToString());
            builder.Append(" Failed : ").AppendLine(this.FailedWorkUnits.ToString());
            builder.Append(" Queued : ").AppendLine(this.QueuedWorkUnits.ToString());
            return builder.ToString();
        }

        /// <summary>
        /// Uses only the identifier and name, which have no setters, so the hash stays the same
        /// while the counters change, and equal objects still share it. Example: a null id and a
        /// null name give 0 * 397 ^ 0 = 0. The unchecked keyword lets the multiplication wrap
        /// instead of throwing on overflow.
        /// </summary>
        public override int GetHashCode()
        {
            return unchecked(((nodeId == null ? 0 : nodeId.GetHashCode()) * 397) ^ (name == null ? 0 : name.GetHashCode()));
        }

        /// <summary>
        /// Copies every field, including the quarantine flag that the constructor does not take.
        /// </summary>
        public object Clone()
        {
            DynamicNodeInfo clone = new DynamicNodeInfo(nodeId, name, activeWorkUnits, queuedWorkUnits, finishedWorkUnits, failedWorkUnits);
            clone.Quarantine = this.Quarantine;
            return clone;
        }
    }
}
