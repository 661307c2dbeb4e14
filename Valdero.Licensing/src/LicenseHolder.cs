using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Valdero.Licensing
{
	/// <summary>
	/// Object serialized to XML to specify the license for this Valdero container
	/// </summary>
	[Serializable]
    public class LicenseHolder
    {
        private String serialNo;
        /// <summary>
        /// Collections are created here and exposed by getter only; XmlSerializer fills them by
        /// adding items, so they must never be null.
        /// </summary>
        private List<MetaDataItem> metaDataItems = new List<MetaDataItem>();
        private int maxMasterNodes;
        private int maxWorkerNodes;
        /// <summary>
        /// An empty list leaves the license unbound to any adapter.
        /// </summary>
        private List<String> macAddresses = new List<String>();
        /// <summary>
        /// Deserialized from the signed XML and checked against DateTime.Now when a
        /// SecureLimitedLicense is built.
        /// </summary>
        private DateTime expiryDate;
        /// <summary>
        /// Carried with the license but not checked by the licensing code.
        /// </summary>
        private String version;

        /// <summary>
        /// Gets or sets the serial no.
        /// </summary>
        /// <value>The serial no.</value>
        public string SerialNo
        {
            get { return serialNo; }
            set { serialNo = value; }
        }
        
        /// <summary>
        /// Gets the meta data.
        /// </summary>
        /// <value>The meta data.</value>
        public List<MetaDataItem> MetaData
        {
            get { return metaDataItems; }
        }

        /// <summary>
        /// Gets or sets the max master nodes.
        /// </summary>
        /// <value>The max master nodes.</value>
        public int MaxMasterNodes
        {
            get { return maxMasterNodes; }
            set { maxMasterNodes = value; }
        }

        /// <summary>
        /// Gets or sets the max worker nodes.
        /// </summary>
        /// <value>The max worker nodes.</value>
        public int MaxWorkerNodes
        {
            get { return maxWorkerNodes; }
            set { maxWorkerNodes = value; }
        }
        
        /// <summary>
        /// Gets the allowed MAC addresses.
        /// </summary>
        /// <value>The various recognized MAC addresses.</value>
        [XmlArrayItem("MACAddress")]
        public List<String> MACAddresses
        {
            // Each entry is written as a MACAddress child element.
            get { return macAddresses; }
        }
		
		/// <summary>
		/// Gets or sets the expiry date, i.e. the date of expiry for this license
		/// </summary>
		/// <value>The expiry date.</value>
		public DateTime ExpiryDate
		{
			get { return expiryDate; }
			set { expiryDate = value; }
		}
        
        /// <summary>
		/// Gets or sets the version of this license (i.e. which version is it designed to work with).
        /// </summary>
        public String Version
        {
            get { return this.version; }
            set { this.version = value; }
        }
    }
}
