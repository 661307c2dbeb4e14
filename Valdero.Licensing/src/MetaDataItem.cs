using System;

namespace Valdero.Licensing
{
    /// <summary>
    /// A named value carried in the metadata of a license (<see cref="LicenseHolder.MetaData"/>).
    /// </summary>
    [Serializable]
    public class MetaDataItem
    {
        private String name;
        private String value;

        /// <summary>
        /// Gets or sets the name of the item.
        /// </summary>
        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the value of the item.
        /// </summary>
        public String Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
    }
}
