namespace Valdero
{
    /// <summary>
    /// With this class we define the constants used by various service which
    /// need to communicate with each other. In case a service is to be
    /// uniquely identified over the entire Valdero runtime environment this
    /// identifier is given a constant value using the following naming
    /// convention. The constant has the following naming convention
    /// 
    /// {ServiceName}ServiceName
    /// 
    /// e.g. Container service will be identified by the 
    /// <see cref="Valdero.Constants.Container"/> as its reference
    /// name
    /// 
    /// The <see cref="Valdero.Constants.DefaultMessageTimeToLive"/> defines the
    /// default TTL of any message in Valdero. The time is expressed in seconds.
    /// The value is set to 5 seconds.
    /// 
    /// Valdero does not use the default port to spawn running node instance
    /// thus the default port number (<see cref="Valdero.Constants.DefaultPort"/>) 
    /// is to be read from configuration file of the running node. 
    /// The <see cref="Valdero.Constants.DefaultManagerUri"/> is the URI to use
    /// when connecting to a master node of the Valdero cloud. If the value is
    /// not set in the <i>GridClient</i> configuration file, the value will point
    /// to the local host. It is the URL to reach for the Management Layer.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Expressed in seconds.
        /// </summary>
        public const int DefaultMessageTimeToLive = 5;
		public const int DefaultPort = 9090;
        /// <summary>
        /// Its port matches DefaultPort. Change both together.
        /// </summary>
        public const string DefaultManagerUri = "http://localhost:9090/Valdero";

        // services used relative to the node life cycle
        public const string Container = "Container";
        public const string MembershipCatalogue = "MembershipCatalogue";
        public const string HeartbeatService = "HeartbeatService";
        public const string AllocationManager = "AllocationManager";
        public const string AllocationService = "AllocationService";
        public const string ReservationManager = "ReservationManager";
        public const string ReservationService = "ReservationService";
        public const string ProvisioningService = "ProvisioningService";

        //Storage :
        public const string StorageService = "StorageService";

        // Licensing
        public const string LicenseService = "LicenseService";

        // Discovery Service:
        public const string DiscoveryService = "DiscoveryService";

        //Monitoring:
        public const string MonitoringService = "MonitoringService";
        public const string ReportingService = "ReportingService";

        // Security:
        public const string SecurityService = "SecurityService";
        public const string ResourceProvisioningService = "ResourceProvisioningService";

        // Accounting:
        public const string AccountingService = "AccountingService";
        public const string ElectionService = "ElectionService";
        public const string LoggingService = "LoggingService";

        public const string GenericValderoUserName = "valdero";

        public const string GenericValderoUserGroup = "Administrators";
        

        // Valdero default user
        public const string DEFAULT_ADMINISTRATOR_USERNAME = "Administrator";
        public const string DEFAULT_ADMINISTRATOR_PASSWORD = "";
        public const string ADMINISTRATOR_GROUP = "admin";

        // Permission Policy
        public const string PERMISSION_POLICY_FILE = "valdero.policy";
	}
}
