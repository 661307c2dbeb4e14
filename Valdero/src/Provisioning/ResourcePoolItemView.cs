using System;
using System.Collections.Generic;
using System.Text;
using Valdero.Entity;
using System.Runtime.Serialization;

namespace Valdero.Provisioning
{
    /// <summary>
    /// Information about resources in any configured resource pool known by the Resource Provisioning Service. The
    /// resource that is identified by a unique id can belong in more that one resource pool so it can appear many times in a list
    /// of resources.
    /// </summary>
    [Serializable]
    public class ResourcePoolItemView : MetadataContainer
    {
        #region Instance variables

        protected string id;
        protected string name;
        protected DateTime startTime;
        /// <summary>
        /// Defaults to Unknown so a view built with the parameterless constructor does not claim a
        /// known state.
        /// </summary>
        protected ItemState state = ItemState.Unknown;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the unique identifier that is associated with this resource.
        /// </summary>
        public string Id
        {
            get { return id; }
        }

        /// <summary>
        /// Gets the descriptive name of this resource.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// The time the resource was added to the pool.
        /// </summary>
        public DateTime StartTime 
        {
            get { return startTime; }
        }

        /// <summary>
        /// The state of the resource as known by the pool.
        /// </summary>
        public ItemState State
        {
            get { return state; }
        }

        /// <summary>
        /// Identifier of the server that indexes this resource in the central index.
        /// This is an optimization for performance purposes and is subject to change.
        /// This field does not guarantees information is up to date: the actual current
        /// index server can be different.
        /// </summary>
        private String indexServer;
        public String IndexServer
        {
            get { return indexServer; }
        }
        
        #endregion

        /// <summary>
        /// Leaves every field at its default; id and name stay null.
        /// </summary>
        public ResourcePoolItemView()
            : base(null)
        {
        }

        public ResourcePoolItemView(String id, String name, DateTime startTime, ItemState state, String indexServer)
            : this(id, name, startTime, state, indexServer, null)
        {
        }

        public ResourcePoolItemView(String id, string name, DateTime startTime, ItemState state, String indexServer, IDictionary<string, string> metadata)
            : base(metadata)
        {
            this.id = id;
            this.name = name;
            this.indexServer = indexServer;
            this.startTime = startTime;
            this.state = state;
        }

        public ResourcePoolItemView(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Keys must match those written in GetObjectData; reading order does not matter, since
            // values are looked up by name.
            this.id = info.GetString("id");
            this.name = info.GetString("name");
            this.indexServer = info.GetString("indexServer");
            this.startTime = info.GetDateTime("startTime");
            this.state = (ItemState) info.GetValue("state", typeof(ItemState));
        }

        /// <summary>
        /// Hides object.ToString instead of overriding it, so a call through an object reference
        /// does not return the id.
        /// </summary>
        public string ToString()
        {
            return this.id;
        }

        #region Serialization

        /// <summary>
        /// Written under the same keys the serialization constructor reads, after the base
        /// metadata.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("id", id);
            info.AddValue("name", name);
            info.AddValue("startTime", startTime);
            info.AddValue("state", state, typeof(ItemState));
            info.AddValue("indexServer", indexServer);
        }

        #endregion
    }
}
