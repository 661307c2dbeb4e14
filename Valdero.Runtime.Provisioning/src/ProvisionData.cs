using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Valdero.Runtime.Provisioning
{
    using Valdero;
	using Valdero.Provisioning;

	/// <summary>
	/// This class contains all the information about a provision request which can be used
	/// by provisioning service to keep track of a provision request transfering it to the 
	/// resource allocation service with the appropriate <see cref="ProvisionResponse"/>
    /// </summary>
    /// <remarks>
    /// In order to perform all the maintenance operations required by the requests, this
    /// class defines also all the properties that link a requst to some specific aspects
    /// of the resource provisioning (e.g. the identifier of the service that answered to
    /// the request).
    /// </remarks>
    [Serializable]
	public class ProvisionData : ProvisionResponse
	{
		#region Constructor(s)
        
        /// <summary>
        /// Creates a new instance of the <see cref="ProvisionData"/> class.
        /// </summary>
        public ProvisionData(ProvisionRequest request)
			: base(request.RequestId)
		{
			// The request's pool, count and metadata are read once here. Later changes to the
			// request are not seen by this object.
			this.poolName = request.Pool;
			this.requested = request.Resources;

			if (request.Metadata.Count > 0)
			{
				foreach (KeyValuePair<string, string> entry in request.Metadata)
				{
					// This assumes the metadata dictionary is already built by the base class,
					// since this class never creates it.
					this.metadata.Add(entry);
				}
			}
		}

        /// <summary>
        /// Creates a new instance of the <see cref="ProvisionData"/> class.
        /// </summary>
        public ProvisionData(ProvisionRequest request, ProvisionResponse response)
			: this(request)
		{
			// Status, error, failure and resource identifiers come from the response, and the
			// request supplies the rest.
			this.status = response.Status;
			this.error = response.Error;
			this.failure = response.Failure;
			this.resourceIds = response.Resources;
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		public ProvisionData(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.poolName = ""; 
			// The key names must match those written in GetObjectData.
			this.poolName = info.GetString("poolName");
			this.requested = info.GetInt32("requested");
			// "metadata" is read here, but GetObjectData in this class never writes it, so it must
			// come from the base serialization.
			this.metadata = (IDictionary<string, string>)info.GetValue("metadata", typeof(IDictionary<string, string>));
			this.uri = info.GetString("uri");
			this.service = info.GetString("service");
		}
        #endregion

        #region Methods
        
        /// <summary>
		/// This method returns a collection of information containing the current state of the provision
		/// request stored as this object. The collection is in the form of a completed <see cref="ProvisionResponse"/>
		/// object. Such information may not be updated and require a merging with additional information contained
		/// in the current <see cref="ProvisionData"/>.
		/// </summary>
		/// <returns>A <see cref="ProvisionResponse"/> containing information about the provision request.</returns>
		public ProvisionResponse GetResponse()
		{
			ProvisionResponse response = null;

			// Returns null for any status other than Failed, Pending or Fulfilled.
			switch (this.status)
			{
				case ProvisionRequestStatus.Failed:
					response = new ProvisionResponse(this.requestId, this.failure, this.error);
					break;
				
				case ProvisionRequestStatus.Pending:
					response = new ProvisionResponse(this.requestId);
					break;
				
				case ProvisionRequestStatus.Fulfilled:
					response = new ProvisionResponse(this.requestId, this.resourceIds);
					break;
			}
			
			return response;
		}

		/// <summary>
		/// This method provides a <see cref="ProvisionRequest"/> which is a copy of the request stored
		/// within this object.
		/// </summary>
		/// <returns>A <see cref="ProvisionRequest"/> object, which is a copy of the provision request stored in this object.</returns>
		public ProvisionRequest GetRequest()
		{
			// The metadata entries are copied into a new request, so changing the copy leaves this
			// object unchanged.
			ProvisionRequest request = new ProvisionRequest(this.requestId);

			foreach (KeyValuePair<string, string> entry in this.metadata)
			{
				request.Metadata.Add(entry);
			}

			request.Pool = this.poolName;
			request.Resources = this.requested;

			return request;
		}

        /// <summary>
        /// Fill serialization data.
        /// </summary>
        /// <param name="info">
        /// The <see cref="SerializationInfo"/> object where additional data should
        /// be stored
        /// </param>
        /// <param name="context">
        /// The <see cref="StreamingContext"/> object
        /// </param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base data is written first, in the same order in which the deserialization
			// constructor reads it through base(info, context).
			base.GetObjectData(info, context);

			info.AddValue("poolName", this.poolName);
			info.AddValue("requested", this.requested);
			info.AddValue("uri", this.uri);
			info.AddValue("service", this.service);
		}
        #endregion

        #region Properties
        
        /// <summary>
        /// The pool where the provision request is enqueued.
		/// </summary>
		public string Pool
		{
			get
			{
				return this.poolName;
			}
			set
			{
				this.poolName = value;
			}
		}

		/// <summary>
		/// Gets the number of resources requested.
		/// </summary>
		public int RequestedResources
		{
			get
			{
				return this.requested;
			}
		}

		/// <summary>
		/// The physical URI where the provisioned resources may be accessed.
		/// </summary>
		public string NodeUri
		{
			get
			{
				return this.uri;
			}
			set
			{
				this.uri = value;
			}
		}
		
        /// <summary>
		/// The identifier of the service exposed by the resources that fulfills this
		/// request.
		/// </summary>
		public string Service
		{
			get
			{
				return this.service;
			}
			set
			{
				this.service = value;
			}
		}

        #endregion

        #region Private Fields
        
        /// <summary>
		/// The name of the resource pool which should handle the provision request.
		/// </summary>
		private string poolName;

		/// <summary>
		/// The number of resources requested.
		/// </summary>
		protected int requested;
		
		/// <summary>
		/// The URI of the resource that in case of successfully provisioning request,
		/// will serve it.
		/// </summary>
		protected string uri;
		
		/// <summary>
		/// The name of the remote service exposed by the provisioned resource.
		/// </summary>
		protected string service;
        #endregion
    }
}
