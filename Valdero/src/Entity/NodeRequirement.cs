/*
 * Describes what a job asks of the nodes it runs on: node count, CPU speed, disk and memory size
 * classes, and whether multicore nodes are allowed. ToString writes these as five pipe-separated
 * label:value pairs, and Parse reads that same text back into a new instance.
 */
using System;

namespace Valdero.Entity
{
    [Serializable]
    public class NodeRequirement
    {
        /// <summary>
        /// A new instance asks for one node of Low CPU speed, Normal disk and memory, with
        /// multicore not allowed.
        /// </summary>
        private int _numberOfNodes = 1;
        private CpuSpeed _cpuSpeed = CpuSpeed.Low;
        private DiskSize _diskSize = DiskSize.Normal;
        private MemorySize _memorySize = MemorySize.Normal;
        private bool _multicoreAllowed = false;

        public override string ToString()
        {
            return string.Format("No. Nodes:{0}|Cpu Speed:{1}|Disk Size:{2}|Memory Size:{3}|MultiCore Allowed:{4}", 
                _numberOfNodes, _cpuSpeed, _diskSize, _memorySize, _multicoreAllowed);
        }

        /// <summary>
        /// Returns null instead of throwing when the input is null, has other than five segments,
        /// or any value fails to parse. Example: "No. Nodes:2|Cpu Speed:Low|Disk Size:Normal|Memory
        /// Size:Normal|MultiCore Allowed:False" yields 2 nodes, Low, Normal, Normal and false.
        /// </summary>
        public static NodeRequirement Parse(String nodeRequirementFormattedString)
        {
            NodeRequirement nr = null;

            try
            {
                String[] vals = nodeRequirementFormattedString.Split(new char[] { '|' });
                if (vals.Length == 5)
                {
                    nr = new NodeRequirement();
                    // Each value is the piece between the first colon and any second one; labels
                    // are not checked, and segments are read by position, so their order must
                    // match ToString.
                    nr.NumberOfNodes = int.Parse(vals[0].Split(new char[] { ':' })[1]);
                    nr.CpuSpeed = (CpuSpeed) Enum.Parse(typeof(CpuSpeed), vals[1].Split(new char[] { ':' })[1]);
                    nr.DiskSize = (DiskSize) Enum.Parse(typeof(DiskSize), vals[2].Split(new char[] { ':' })[1]);
                    nr.MemorySize = (MemorySize) Enum.Parse(typeof(MemorySize), vals[3].Split(new char[] { ':' })[1]);
                    nr.MultiCoreAllowed = bool.Parse(vals[4].Split(new char[] {':'})[1]);
                }
            }
            catch (Exception)
            {
                nr = null;
            }

            return nr;
        }


        public int NumberOfNodes
        {
            get { return _numberOfNodes; }
            set { _numberOfNodes = value; }
        }

        public CpuSpeed CpuSpeed
        {
            get { return _cpuSpeed; }
            set { _cpuSpeed = value; }
        }

        public DiskSize DiskSize
        {
            get { return _diskSize; }
            set { _diskSize = value; }
        }

        public MemorySize MemorySize
        {
            get { return _memorySize; }
            set { _memorySize = value; }
        }

        public bool MultiCoreAllowed
        {
            get { return _multicoreAllowed; }
            set { _multicoreAllowed = value; }
        }
    }
}
