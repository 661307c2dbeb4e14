using System;

namespace Valdero.Runtime
{
    /// <summary>
    /// A node represents a single container on which a collection of services are
    /// hosted. In order to optimize rsource utilization and reduce load a node is typed.
    /// The following is a comprehensive list of node types that caprture relationship
    /// with respect to container activation and domain type.
    /// </summary>
    [Flags]
    public enum NodeType
    {
        /// <summary>
        /// No node type. Permanent node types are composed of 
        /// <see cref="Worker"/> and <see cref="Master"/>
        /// </summary>
        None = 0x0000,
        /// <summary>
        /// A node that hosts services that are related to workload execution.
        /// Worker nodes are spawn and removed daynamically if and only if the
        /// node hosts execution services. Invalid state also refers to this.
        /// </summary>
        Worker =0x0001,

        /// <summary>
        /// A node that hosts services that are related to some administrative tasks.
        /// Master nodes are permanent. The only node configuration that can refer to
        /// this state is that one that has been set to false for checking domain persistency.
        /// </summary>
        Master = 0x0002,

        /// <summary>
        /// A node that hosts services related to both administration and execution.
        /// Typically repersents a mixed node. The only node configuration that can refer to
        /// this state is [master domain persistency is set to true and
        /// execution persistency is set to false ] AND [
        /// master domain persistency is set to false and execution persistency
        /// is set to true] 
        /// </summary>
        Mixed = 0x0003,

        /// <summary>
        /// A node that is capable of hosting services that are charecterized by virtualization.
        /// Typically virtual nodes are hosted whithin worker or master or mixed containers.
        /// </summary>
        Virtual = 0x0004,
        Free = None
    }
}
