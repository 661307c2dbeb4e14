using System;

namespace Valdero.Runtime.Provisioning
{
	/// <summary>
	/// This event argument class extends the base <see cref="EventArgs"/>
	/// class for storing information about request and resource when the
	/// <see cref="ResourcePoolManagerBase.ResourceActive"/> event is 
	/// fired.
	/// </summary>
	public class ResourceActiveEventArgs : EventArgs
	{
		#region Constructor(s)

		/// <summary>
		/// Creates a new instance of the <see cref="ResourceActiveEventArgs"/> class.
		/// </summary>
		/// <param name="requestId">
		/// A <see cref="string"/> containing the identifier of the request fulfilled
		/// by the active resource that generated the event.
		/// </param>
		/// <param name="uri">
		/// A <see cref="string"/> containing the connection endpoint of the active
		/// resource. Through this URI it is possible to communicate with the client
		/// services running on the same.
		/// </param>
		public ResourceActiveEventArgs(string requestId, string uri)
		{
			// Neither value is checked, so both properties may return null.
			this.requestId = requestId;
			this.uri = uri;
		}

		#endregion

		#region Properties
		
		/// <summary>
		/// Gets the identifier of the request fulfilled by the active resource
		/// that generated this event.
		/// </summary>
		public string RequestId
		{
			get
			{
				return this.requestId;
			}
		}

		/// <summary>
		/// Gets the connection URI of the resource.
		/// </summary>
		public string ResourceUri
		{
			get
			{
				return this.uri;
			}
		}

		#endregion

        #region Protected Fields
        
        /// <summary>
		/// The request identifier.
		/// </summary>
		protected string requestId;

		/// <summary>
		/// The resource URI.
		/// </summary>
		protected string uri;
        
        #endregion
    }
}
