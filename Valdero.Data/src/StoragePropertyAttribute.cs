using System;


namespace Valdero.Data
{
    /// <summary>
    /// This attribute is used to decorate classes implementing the IFileTransferFactory.
    /// Each factory has a parameter class that defines the configuration for it, that
    /// is the properties of the IFileTransferFactory object.
    /// This attribute classifies the group of mandatory properties for a configuration.
    /// Each mandatory property is identified by a name and a brief description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class StoragePropertyAttribute : Attribute
    {
        protected string name;
        protected string description;

        /// <summary>
        /// The name of the property. This is used to identify the mandatory property.
        /// </summary>
        public string Name
        {
            get { return this.name; }
            set
            {
                if (String.IsNullOrEmpty(value))
                    throw new ArgumentException("Name property cannot be set to null or an empty string.");

                this.name = value;
            }
        }

        /// <summary>
        /// The string describing the property.
        /// </summary>
        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        /// <summary>
        /// Initializes a new instance of the StoragePropertyAttribute class.
        /// </summary>
        public StoragePropertyAttribute(string name, string description)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentException("Name property cannot be set to null or an empty string.", "name");
            }

            this.name = name;
            this.description = description;           
        }
    }
}
