using System;
using System.Collections.Generic;
using System.Text;
using Valdero.Entity;
using System.Runtime.Serialization;

namespace Valdero.Provisioning
{
    /// <summary>
    /// Describles the current utilization of a <see cref="IResourcePool">Resource Pool</see> managed
    /// by a Resource Provisioning Service.
    /// </summary>
    [Serializable]
    public class ResourcePoolView : MetadataContainer
    {
        /// <summary>
        /// Defines the contant value that identifies resource pools with infinite capacity.
        /// Pools created from expandable resource descriptor are normally of this type.
        /// </summary>
        public const int InfiniteCapacity = -1;

        /// <summary>
        /// The keys read here must match those written in GetObjectData.
        /// </summary>
        public ResourcePoolView(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.capacity = info.GetInt32("capacity");
            this.name = info.GetString("name");
            this.allocated = info.GetInt32("allocated");
            this.poolType = info.GetString("poolType");
            this.cost = info.GetDouble("cost");
        }

        public ResourcePoolView()
            : base(null)
        {
        }

        /// <summary>
        /// A pool built this way has a cost of 0.
        /// </summary>
        public ResourcePoolView(String name, int capacity, int allocated, String poolType)
            : this(name, capacity, allocated, poolType, 0.0D)
        {
        }

        public ResourcePoolView(String name, int capacity, int allocated, String poolType, double cost)
            : this(name, capacity, allocated, poolType, cost, null)
        {
        }

        public ResourcePoolView(String name, int capacity, int allocated, String poolType, double cost, IDictionary<string, string> metadata)
            : base(metadata)
        {
            this.name = name;
            this.capacity = capacity;
            this.allocated = allocated;
            this.poolType = poolType;
            this.cost = cost;
        }

        #region Properties

        protected string name;
        /// <summary>
        /// Gets the name of this resource pool.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        protected int capacity;
        /// <summary>
        /// Gets the maximum number of resources that can be allocated for this pool.
        /// </summary>
        public int Capacity
        {
            get { return capacity; }
        }

        protected int allocated = 0;
        /// <summary>
        /// Gets the current number of resources already allocated.
        /// </summary>
        public int Allocated
        {
            get { return allocated; }
        }

        /// <summary>
        /// Gets the current number of resources available
        /// </summary>
        public int Available
        {
            get 
            {

                // An infinite pool reports -1 as available, so callers must check for
                // InfiniteCapacity before comparing or summing.
                if (Capacity == InfiniteCapacity)
                {
                    return InfiniteCapacity;
                }
                
                // For example a capacity of 10 with 4 allocated gives 6; nothing stops the result
                // going negative when allocated exceeds capacity.
                return Capacity - Allocated; 
            }
        }

        protected string poolType;
        /// <summary>
        /// Gets a string containing a description for this type of resource pool.
        /// </summary>
        public string TypeDescription
        {
            get { return poolType; }
        }

        /// <summary>
        /// Unset cost is zero; the property summary treats negative costs as free.
        /// </summary>
        protected double cost = 0.0D;
        /// <summary>
        /// Gets the cost for instantiating one resource of this type.
        /// If the cost is negative, it means this resource is free and incurs no cost.
        /// </summary>
        public double ResourceCost
        {
            get { return cost; }
        }

        #endregion

        /// <summary>
        /// Base metadata is written before the pool fields, under the same keys the serialization
        /// constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("name", this.name);
            info.AddValue("capacity", this.capacity);
            info.AddValue("allocated", this.allocated);
            info.AddValue("poolType", this.poolType);
            info.AddValue("cost", this.cost);
        }
        
        public override string ToString()
        {
            return this.name;
        }
    }
}
