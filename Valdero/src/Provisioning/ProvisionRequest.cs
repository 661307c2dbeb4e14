using System;
using System.Collections.Generic;
using System.Text;
using Valdero.Entity;
using System.Runtime.Serialization;

namespace Valdero.Provisioning
{
    /// <summary>
    /// The provisioning request abstraction the client crafts when it needs to get resources
    /// from Valdero opportunistic provisioning services.
    /// </summary>
    [Serializable]
    public sealed class ProvisionRequest : MetadataContainer, ISerializable
    {
        private string poolName = "";
        /// <summary>
        /// Gets the name of the pool owning the resources interested in.
        /// </summary>
        public string Pool
        {
            get { return this.poolName; }
            set { this.poolName = value; }
        }

        private string requestId;
        /// <summary>
        /// Gets the request identifier.
        /// </summary>
        public string RequestId
        {
            get { return this.requestId; }
        }

        private int resources;
        /// <summary>
        /// Gets or sets the number of resources interested in.
        /// </summary>
        public int Resources
        {
            get { return this.resources; }
            set { this.resources = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProvisionRequest"/> class.
        /// </summary>
        /// <param name="requestId">string containing the request identifier</param>
        /// <exception cref="ArgumentException">if the request id specified is not valid</exception>
        public ProvisionRequest(string requestId)
            : base(null)
        {
            // check if request id specified is valid
            bool ok = ProvisionRequest.CheckId(requestId);

            // Only GUID identifiers are accepted, so identifiers from other schemes are rejected
            // here.
            if (!ok)
            {
                throw new ArgumentException("Provision request identifier is not valid.", "requestId");
            }

            this.requestId = requestId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProvisionRequest"/> class.
        /// </summary>
        public ProvisionRequest()
            : base(null)
        {
            // create the id
            this.requestId = ProvisionRequest.GetId();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProvisionRequest"/> class.
        /// </summary>
        /// <param name="metadata">dictionary with pairs of name and value used to initialize the metadata section for th request</param>
        public ProvisionRequest(IDictionary<string, string> metadata)
            : base(metadata)
        {
            // create the id
            this.requestId = ProvisionRequest.GetId();
        }

        /// <summary>
        /// Serialization constructor.
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">streaming context</param>
        public ProvisionRequest(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The field names read here must match those written in GetObjectData exactly, or
            // deserialization fails.
            this.requestId = info.GetString("requestId");
            this.poolName = info.GetString("poolName");
            this.resources = info.GetInt32("resources");
        }

        /// <summary>
        /// Custom serialization operator.
        /// </summary>
        /// <param name="info">serialization info</param>
        /// <param name="context">context</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Base metadata is written first, so the base serialization constructor can restore it
            // before these fields are read.
            base.GetObjectData(info, context);

            info.AddValue("requestId", requestId);
            info.AddValue("poolName", poolName);
            info.AddValue("resources", resources);
        }

        /// <summary>
        /// Formats the state of this request in a readable string.
        /// </summary>
        /// <returns>string containing request information in a human readable format</returns>
        public override string ToString()
        {
            return String.Format("[Id:{0}, Pool:{1}, Allocated:{2}]", requestId, string.IsNullOrEmpty(poolName) ? "<none>" : poolName, resources);
        }

		/// <summary>
		/// Equality rests on the identifier alone; pool and resource count are ignored. GetHashCode
		/// is not overridden, so hash-based collections do not follow this equality.
		/// </summary>
		public override bool Equals(object other)
		{
			ProvisionRequest req = other as ProvisionRequest;
			if (req == null)
			{
				return false;
			}

			return requestId == req.requestId;
		}

            #region Private methods

        /// <summary>
        /// Gets the identifier of the provisioning request.
        /// </summary>
        /// <returns>string containing the globally unique request identifier</returns>
        private static string GetId()
        {
            return Valdero.Util.GetGloballyUniqueId();
        }

        /// <summary>
        /// Checks if a request id is a GUID or not.
        /// </summary>
        /// <param name="requestId">string containing the request id to test</param>
        /// <returns>true if the request id is a GUID, false otherwise</returns>
        private static bool CheckId(string requestId)
        {
            return Valdero.Util.IsValidGuid(requestId);
        }

            #endregion
    }
}
