using System;

namespace Valdero.Runtime.Provisioning
{
    using Valdero.Reporting;
	using Valdero.Provisioning;

	/// <summary>
	/// This class extends the <see cref="ReportingData"/> class in order to allow
	/// the collection of information about provisioning requests and related resource
	/// allocation.
	/// </summary>
	[Serializable]
	public class ProvisionMonitoringData : ReportingData
	{
		#region Constructor(s)
        
        /// <summary>
        /// Creates a new instance of the <see cref="ProvisionMonitoringData"/> class.
        /// </summary>
        public ProvisionMonitoringData()
			: base() 
		{
		}

		/// <summary>
		/// Creates a new instance of the <see cref="ProvisionMonitoringData"/> class.
		/// </summary>
		/// <param name="nodeUri">
		/// A <see cref="string"/> containing the URI of the remote node.
		/// </param>
		/// <param name="serviceName">
		/// A <see cref="string"/> containing the name of the service, reporting
		/// this monitoring information, running on the remote node reachable with
		/// the given URI.
		/// </param>
		public ProvisionMonitoringData(string nodeUri, string serviceName)
			: base(nodeUri, serviceName) 
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the action fulfilled with the request.
		/// </summary>
		public ProvisionMonitoringAction Action
		{
			get
			{
				return this.action;
			}
			set
			{
				this.action = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the identifier of the request related to the monitoring
		/// information.
		/// </summary>
		public string RequestId
		{
			get
			{
				return this.requestId;
			}
			set
			{
				this.requestId = value;
			}
		}

		/// <summary>
		/// Gets or sets the pool which has been serving the request.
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
		/// Gets or sets the number of requested resources.
		/// </summary>
		public int Requested
		{
			get
			{
				return this.requested;
			}
			set
			{
				this.requested = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the number of provisioned resources.
		/// </summary>
		public int Provisioned
		{
			get
			{
				return this.provisioned;
			}
			set
			{
				this.provisioned = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the time elapsed from the creation of the request to the reporting
		/// action.
		/// </summary>
		public TimeSpan Elapsed
		{
			get
			{
				return this.elapsed;
			}
			set
			{
				this.elapsed = value;
			}
		}
        
        #endregion

        #region Private Fields
        
        /// <summary>
		/// A <see cref="ProvisionMonitoringAction"/> enumeration indicating the reason
		/// why some monitoring information has been delivered.
		/// </summary>
		protected ProvisionMonitoringAction action;

		/// <summary>
		/// The identifier of the provision request.
		/// </summary>
		protected string requestId = "";

		/// <summary>
		/// The name of the pool which is serving the request.
		/// </summary>
		private string poolName = "";

		/// <summary>
		/// The number of requested resources.
		/// </summary>
		protected int requested;

		/// <summary>
		/// The number of provisioned resources.
		/// </summary>
		protected int provisioned;

		/// <summary>
		/// The time elapsed from the start of the request to the monitoring action.
		/// </summary>
		protected TimeSpan elapsed;

        #endregion
    }
}
