using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Valdero.Provisioning;

namespace Valdero.Runtime.Provisioning
{
	/// <summary>
	/// This store maintains all required information about provision request in memory.
	/// The current implementation does not consider persistence, in case of service termination
	/// this information is lost. Persistent storage for this information must extend either this store
	/// or the <see cref="IProvisionStore"/> interface and be registered for serialization/deserialization
	/// at configuration time.
	/// </summary>
	[Serializable]
	public class InMemoryProvisionStore : ISerializable, IProvisionStore
	{
		#region Constructor(s)

		/// <summary>
		/// Creates a new instance of the <see cref="InMemoryProvisionStore"/> class.
		/// </summary>
		public InMemoryProvisionStore()
		{
			// Keys are request identifiers. Every operation below touches this dictionary only
			// while holding synchLock.
			this.requests = new Dictionary<string, ProvisionData>();
		}

		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		public InMemoryProvisionStore(SerializationInfo info, StreamingContext context)
		{
			// The key and the declared type must match those written in GetObjectData, or this
			// lookup fails on deserialization.
			this.requests = (IDictionary<string, ProvisionData>)info.GetValue("requests", typeof(IDictionary<string, ProvisionData>));
		}

		#endregion
        
		#region ISerializable Members

		/// <summary>
		/// Fill serialization info data.
		/// </summary>
		/// <param name="info">
		/// The <see cref="SerializationInfo"/> object to be used for filling
		/// the information
		/// </param>
		/// <param name="context">
		/// The <see cref="StreamingContext"/> object
		/// </param>
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The dictionary is stored under its interface type, so a subclass may swap the
			// concrete dictionary without changing the stored entry.
			info.AddValue("requests", this.requests, typeof(IDictionary<string, ProvisionData>));
		}

		#endregion

		#region IProvisionStore Members

		/// <summary>
		/// Method for adding a new provision request to the store, if not already present.
		/// </summary>
		/// <param name="request">
		/// A <see cref="ProvisionData"/> object containing all the information about the
		/// provision request.
		/// </param>
		/// <returns>
		/// A bool indicating the result of the operation. The method returns true
		/// if the information has been added to the store, otherwise false.
		/// </returns>
		public bool Add(ProvisionData request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request", "Provision information cannot be null.");
			}

			bool ret = false;

			lock (this.synchLock)
			{
				// A second Add with an identifier already present is ignored and returns false.
				// The stored object is never replaced here, so changes go through Update.
				if (this.requests.ContainsKey(request.RequestId) == false)
				{
					this.requests.Add(request.RequestId, request);
					ret = true;
				}
			}

			return ret;
		}

		/// <summary>
		/// Method for removing a provision request from the store, if present.
		/// </summary>
		/// <param name="requestId">
		/// A <see cref="string"/> that is the identifier of the provision request.
		/// </param>
		/// <returns>
		/// A bool indicating the result of the operation. The method returns true
		/// if the information has been removed from the store, otherwise false.
		/// </returns>
		public bool Remove(string requestId)
		{
			if (requestId == null)
			{
				throw new ArgumentNullException("requestId", "Provision request identifier cannot be null.");
			}

			bool ret = false;

			lock (this.synchLock)
			{
				// A missing identifier is not an error: the method returns false and leaves the
				// store unchanged.
				if (this.requests.ContainsKey(requestId) == true)
				{
					this.requests.Remove(requestId);
					ret = true;
				}
			}

			return ret;
		}

		/// <summary>
		/// Method for updating a provision request in the store, whether present.
		/// </summary>
		/// <param name="request">
		/// A <see cref="ProvisionData"/> object containing the updated version
		/// of the information about the provision request.
		/// </param>
		/// <returns></returns>
		public bool Update(ProvisionData request)
		{
			if (request == null)
			{
				throw new ArgumentNullException("request", "Provision information cannot be null.");
			}

			bool ret = false;

			lock (this.synchLock)
			{
				// Update never inserts. An unknown identifier returns false, so a request must be
				// added before it can be updated.
				if (this.requests.ContainsKey(request.RequestId) == true)
				{
					this.requests[request.RequestId] = request;
					ret = true;
				}
			}

			return ret;
		}

		/// <summary>
		/// This method removes all the requests from the store. Notice that this is an 
		/// irreversible operation and no mechanism for recovery is provided by this 
		/// store implementation.
		/// </summary>
		public void Clear()
		{
			lock (this.synchLock)
			{
				this.requests.Clear();
			}
		}

		/// <summary>
		/// Method for searching a provision request by identifier.
		/// </summary>
		/// <param name="requestId">
		/// A <see cref="string"/> that is the identifier of the provision request
		/// to search.
		/// </param>
		/// <returns></returns>
		public ProvisionData Find(string requestId)
		{
			if (requestId == null)
			{
				throw new ArgumentNullException("requestId", "Provision request identifier cannot be null.");
			}
            ProvisionData ret = null;

			lock (this.synchLock)
			{
				// Returns null when the identifier is unknown, so callers must check for null
				// rather than catch an exception.
				if (this.requests.ContainsKey(requestId) == true)
				{
					ret = this.requests[requestId];
				}
			}

            return ret;
		}

		/// <summary>
		/// Method for querying the store for provision request in a certain
		/// status. When status is not defined all the requests are returned.
		/// </summary>
		/// <param name="status"></param>
		/// <returns></returns>
		public IList<ProvisionData> Find(ProvisionRequestStatus? status)
		{
			List<ProvisionData> ret = new List<ProvisionData>();

			lock (this.synchLock)
			{
				// With an empty store or no match the result is an empty list, never null.
				if (this.requests.Count > 0)
				{
					if (status.HasValue == true)
					{
						foreach (ProvisionData data in this.requests.Values)
						{
							if (data.Status == status.Value)
							{
								ret.Add(data);
							}
						}
					}
					else
					{
						// A null status means no filter, and every stored request is returned.
						ret.AddRange(this.requests.Values);
					}
				}
			}

			// The list is a new copy built under the lock, but its elements are the stored objects
			// themselves.
			return ret;
		}

        /// <summary>
        /// Method for initializing the store.
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// Method for stopping the store.
        /// </summary>
        public void Shutdown()
        {
        }

		#endregion

        #region Protected Fields
        
        /// <summary>
		/// This dictionary maintains the mapping among request identifiers and
		/// provision information.
		/// </summary>
		protected IDictionary<string, ProvisionData> requests;

		/// <summary>
		/// An object used for synchronizing access to the dictionary of providion requests.
		/// </summary>
		protected object synchLock = new object();

        #endregion
    }
}
