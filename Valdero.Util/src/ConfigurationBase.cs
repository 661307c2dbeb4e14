using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.IO;

namespace Valdero
{
    /// <summary>
    /// Simple class to model a container configuration which most of components in the framework follow.
    /// </summary>
    [Serializable]
    [XmlRoot("configuration")]
    public class ConfigurationBase : IXmlSerializable
    {
        #region Private fields
        /// <summary>
        /// The file from which the config was loaded.
        /// </summary>
        protected string path;
        protected IList<PropertyGroup> groups;
        private ArrayList installCommands;
        private ArrayList uninstallCommands;
        private string installationTotal;
        private string home;
        private string ftpRepositoryServer;
        private string ftpUser;
        private string ftpPassword;
        #endregion

        #region Public properties
        /// <summary>
        /// Returns the system path to the  from which the config was loaded
        /// </summary>
        public string Path
        {
            get
            {
                return path;
            }
        }

        /// <summary>
        /// Returns an IEnumerable collection of PropertyGroup models.
        /// </summary>
        public IEnumerable<PropertyGroup> Groups
        {
            get
            {
                return groups;
            }
        }

        /// <summary>
        /// Returns the number of groups contained in the configuration.
        /// </summary>
        public int GroupCount
        {
            get
            {
                return groups.Count;
            }
        }

        /// <summary>
        /// The collection of INSTALL COMMAND for a specific operating system
        /// </summary>
        public ArrayList InstallCommands
        {
            set {
                installCommands = value;
            }

            get {
                return installCommands;
            }
        }

        /// <summary>
        /// The collection of UNINSTALL COMMAND for a specific operating system
        /// </summary>
        public ArrayList UninstallCommands
        {
            set
            {
                uninstallCommands = value;
            }

            get
            {
                return uninstallCommands;
            }
        }

        /// <summary>
        /// The total number of installation which can be possible. If this number is zero,
        /// Deployment Service assumes there is no restriction
        /// </summary>
        public string InstallationTotal
        {
            set {
                installationTotal = value;
            }

            get {
                return installationTotal;
            }
        }

        /// <summary>
        /// The deployment path for Operating system which this configuration is appicable on.
        /// (e.g for Windows this deployment is envisaged to be c:/Valdero)
        /// </summary>
        public string Home
        {
            set
            {
                home = value;
            }

            get
            {
                return home;
            }
        }

        /// <summary>
        /// The URL of FTP Server which contains the operating system specific installation packages
        /// </summary>
        public string FtpRepositoryServer
        {
            set
            {
                ftpRepositoryServer = value;
            }

            get
            {
                return ftpRepositoryServer;
            }
        }

        /// <summary>
        /// Credentials -- User Name of FTP
        /// </summary>
        public string FtpUser
        {
            set
            {
                ftpUser = value;
            }

            get
            {
                return ftpUser;
            }
        }

        /// <summary>
        /// Credentials -- Password of FTP
        /// </summary>
        public string FtpPassword
        {
            set
            {
                ftpPassword = value;
            }

            get
            {
                return ftpPassword;
            }
        }
        #endregion

        /// <summary>
        /// Constructor:
        ///  * initializes the groups to empty 
        /// </summary>
        public ConfigurationBase() {
            groups = new List<PropertyGroup>();
        }

        #region XmlSerializable methods

        /// <summary>
        /// Returns a schema.
        /// </summary>
        /// <returns>Always returns <code>null</code>.</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the ConfigurationBase from XML. This method is usually not called directly since
        /// this class implements the IXmlSerializable interface and the serialization / deserialization is thus done with an
        /// XmlSerializer.
        /// </summary>
        /// <param name="reader">An XmlTextReader to deserialize from</param>
        public virtual void ReadXml(XmlReader reader)
        {
            // Read first element.
            reader.ReadStartElement();
            
            DoReadGroups(reader);
        }

        /// <summary>
        /// Writes the ConfigurationBase as XML. This method is usually not called directly since
        /// this class implements the IXmlSerializable interface and the serialization / deserialization is thus done with an
        /// XmlSerializer.
        /// </summary>
        /// <param name="writer">The XmlTextWriter to serialize to.</param>
        public virtual void WriteXml(XmlWriter writer)
        {
            DoWriteGroups(writer);
        }

        #endregion


        /// <summary>
        /// Retrieves the specified property from this configuration. Basically this is a shortcut for
        /// GroupName["PropertyName"].
        /// </summary>
        /// <param name="propertyName">The fully qualified property name, e.g. MyGroup.MyProperty</param>
        /// <returns>the value as a string or null if the property does not exist.</returns>
        public string GetProperty(string propertyName)
        {
            return GetProperty(propertyName, true);
        }

        /// <summary>
        /// Retrieves the specified property from this configuration. Basically this is a shortcut for
        /// GroupName["PropertyName"].
        /// </summary>
        /// <param name="propertyName">The fully qualified property name, e.g. MyGroup.MyProperty</param>
        /// <param name="bStrict">A boolean flag indicating whether the property must exist.
        ///  - if bStrict == true, thrown an exception if the property does not exist in the config.
        ///  - if bStrict == false, do not throw an exception if the property does not exist in the config.</param>
        /// <returns>
        /// The value as a string or null if the property does not exist.
        /// </returns>
        public string GetProperty(string propertyName, bool bStrict)
        {
            int index = propertyName.IndexOf('.');

            if (index > 0)
            {
                string groupName = propertyName.Substring(0, index);
                string propName = propertyName.Substring(index + 1);
                if (propName == String.Empty)
                {
                    throw new ArgumentException(
                        "propertyName does not indicates a fully qualified property name.", "propertyName");
                }

                PropertyGroup g = this[groupName];
                if (g == null)
                {
                    if (bStrict)
                    {
                        throw new ArgumentException(
                            "The group part of  propertyName does not indicates an existing group.", "propertyName");
                    }
                    return null;
                }

                string val = g[propName];
                if (val == null)
                {
                    if (bStrict)
                    {
                        throw new ArgumentException(
                            "The property part of  propertyName does not indicates an existing property.",
                            "propertyName");
                    }
                }
                return val;
            }

            if (bStrict)
            {
                throw new ArgumentException(
                    "propertyName does not indicates a fully qualified property name", "propertyName");
            }
            return null;
        }

        /// <summary>
        /// Sets the specified property.  Basically this is shortcut for GroupName["PropertyName"].
        /// </summary>
        /// <param name="propertyName">The fully qualified property name, e.g. MyGroup.MyProperty</param>
        /// <param name="propertyValue">The property's new value</param>
        public void SetProperty(string propertyName, string propertyValue)
        {
            SetProperty(propertyName, propertyValue, true);
        }

        /// <summary>
        /// Sets the specified property.  Basically this is shortcut for GroupName["PropertyName"].
        /// </summary>
        /// <param name="propertyName">The fully qualified property name</param>
        /// <param name="bStrict">
        ///  * If bStrict == true, if the property exists or not; if not we try to add it so an exception is
        /// thrown if the group does not contain the specified property.
        ///    * If bStrict == false, group and property names are not strictly validated and therefore the property of
        /// interest is set to the specified value.
        /// </param>
        public void SetProperty(string propertyName, string propertyValue, bool bStrict)
        {
            int index = propertyName.IndexOf('.');
            if (index > 0)
            {
                string groupName = propertyName.Substring(0, index);
                string propName = propertyName.Substring(index + 1);
                if (propName == String.Empty)
                {
                    throw new ArgumentException(
                        "propertyName does not indicates a fully qualified property name.", "propertyName");
                }

                PropertyGroup g = this[groupName];
                if (g == null)
                {
                    if (bStrict)
                    {
                        throw new ArgumentException(
                            "The group part of  propertyName does not indicates an existing group.", "propertyName");
                    }
                    g = new PropertyGroup(groupName);
                    g.Add(new Property(propName, propertyValue));
                    groups.Add(g);
                }
                else
                {
                    Property p = null;
                    if (g.PropertyCount != 0)
                    {
                        foreach (Property prop in g.Properties)
                        {
                            if (String.Compare(prop.Name, propName) == 0)
                            {
                                p = prop;
                                break;
                            }
                        }
                    }

                    if (p == null)
                    {
                        if (bStrict)
                        {
                            throw new ArgumentException(
                                "The property part of  propertyName does not indicates an existing property.",
                                "propertyName");
                        }
                        g.Add(new Property(propName, propertyValue));
                    }
                    else
                    {
                        p.Value = propertyValue;
                    }
                }
            }
            else
            {
                throw new ArgumentException(
                    "propertyName does not indicates a fully qualified property name", "propertyName");
            }
        }

        /// <summary>
        /// Retrieves or stores a PropertyGroup with the given name from and to the groups collection, respectively.
        /// </summary>
        /// <param name="groupName">the name under which the PropertyGroup of interest is stored in the group</param>
        /// <returns>a PropertyGroup instance </returns>
        public PropertyGroup this[string groupName]
        {
            get
            {
                if (String.IsNullOrEmpty(groupName))
                {
                    throw new ArgumentException("PropertyGroup name cannot be null or empty!", "groupName");
                }

                for (int i = 0; i < groups.Count; i++)
                {
                    PropertyGroup g = groups[i];
                    if (g.Name == groupName)
                    {
                        return g;
                    }
                }
                return null;
            }
            set
            {
                if (String.IsNullOrEmpty(groupName))
                {
                    throw new ArgumentException("PropertyGroup name cannot be null or empty!", "groupName");
                }
                if (value == null)
                {
                    throw new ArgumentNullException("Cannot store a null PropertyGroup instance in the configuration.");
                }

                if (value.Name != groupName)
                {
                    throw new ArgumentException(
                        "The Name property of the PropertyGroup instance must be the same as the value provided with the 'groupName' key.",
                        "groupName");
                }

                bool bSearchFlag = false;
                for (int i = 0; i < groups.Count; i++)
                {
                    PropertyGroup g = groups[i];
                    if (g.Name == value.Name)
                    {
                        groups[i] = value;
                        bSearchFlag = true;
                        break;
                    }
                }
                if (!bSearchFlag)
                {
                    groups.Add(value);
                }
            }
        }

        /// <summary>
        /// Adds a pre-created PropertyGroup to the current groups of the config
        /// </summary>
        /// <param name="group">The new PropertyGroup to add to the list of current groups of the config</param>
        public void Add(PropertyGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("Cannot add a null PropertyGroup!", "group");
            }

            for (int i = 0; i < groups.Count; i++)
            {
                PropertyGroup g = groups[i];
                if (g.Name == group.Name)
                {
                    throw new ArgumentException("A PropertyGroup with the same name is already in the list!", "group");
                }
            }

            groups.Add(group);
        }

        /// <summary>
        /// Adds a new PropertyGroup instance to the current groups of the config and returns it to the client.
        /// </summary>
        /// <param name="groupName">The name of the new group ot add to the config's list of groups</param>
        /// <returns>A PropertyGroup instance to which to add new properties</returns>
        public PropertyGroup Add(string groupName)
        {
            if (groupName == null)
            {
                throw new ArgumentNullException("Group name cannot be null!", "groupName");
            }

            for (int i = 0; i < groups.Count; i++)
            {
                PropertyGroup g = groups[i];
                if (g.Name == groupName)
                {
                    throw new ArgumentException("A PropertyGroup with the same name is already in the list!", "group");
                }
            }

            PropertyGroup newGroup = new PropertyGroup(groupName);
            groups.Add(newGroup);
            return newGroup;
        }

        /// <summary>
        /// Removes an existing PropertyGroup from the list of current groups of the config
        /// </summary>
        /// <param name="group">The PropertyGroup to remove</param>
        public void Remove(PropertyGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("Cannot remove a null PropertyGroup!", "group");
            }

            for (int i = 0; i < groups.Count; i++)
            {
                if (groups[i] == group)
                {
                    groups.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Removes an existing PropertyGroup from the list of current groups of the config
        /// </summary>
        /// <param name="name">The name of the PropertyGrouo to remove</param>
        public void Remove(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentException("PropertyGroup name cannot be null or empty!", "name");
            }

            for (int i = 0; i < groups.Count; i++)
            {
                PropertyGroup g = groups[i];
                if (g.Name == name)
                {
                    groups.RemoveAt(i);
                    return;
                }
            }
        }

        /// <summary>
        /// Load configuration from disk or other stream.
        /// </summary>
        /// <param name="confPath">the file path of the configuration file</param>
        /// <returns>a Configuration instance with its content loaded from the specified file path</returns>
        public static ConfigurationBase FromFile(string confPath)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigurationBase));
                using (FileStream stream = new FileStream(confPath, FileMode.Open, FileAccess.Read))
                {
                    ConfigurationBase conf = (ConfigurationBase) serializer.Deserialize(stream);
                    conf.path = confPath;
                    return conf;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error reading the configuration file: " + confPath, ex);
            }
        }

        /// <summary>
        /// Make a copy of this configuration object.
        /// </summary>
        /// <returns>
        /// A copy of the configuration instance.
        /// </returns>
        public ConfigurationBase Clone()
        {
            ConfigurationBase newConfig = new ConfigurationBase();
            for (int i = 0; i < groups.Count; i++)
            {
                PropertyGroup group = groups[i];
                newConfig.groups.Add(group.Clone());
            }
            newConfig.path = path;
            return newConfig;
        }

        /// <summary>
        /// Persists this configuration instance into the same file from which it was loaded. This basically
        /// serializes the configuration instance into an XML file.
        /// </summary>
        public void Save()
        {
            Save(path);
        }
        
        /// <summary>
        /// Serializes this configuration instance into the specified file.
        /// </summary>
        /// <param name="path">the path to where the serialized configuration should be saved (path could be any one
        /// of Windows, Linux or Mac file-system formats that imply the "real path" -- Mono clr takes care of the
        /// path format consisten so then we do not need to validate the format ourselves</param>
        public void Save(string path)
        {
	    //in case that path consists of only a file name with no parent
	    //directories, we assume that the config exists in the current
	    //directory
            string dir = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            //serialize
            XmlSerializer serializer = new XmlSerializer(GetType());
            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                serializer.Serialize(stream, this);
            }

            this.path = path;
        }

        /// <summary>
        /// Returns the path of the given configuration file inside the data directory of the current process.
        /// </summary>
        public static string GetConfigFilePath(string filename)
        {
            string result = Util.GetDataPathByProcess(string.Empty, false);
            result = System.IO.Path.Combine(result, filename);

            return result;
        }

        /// <summary>
        /// Writes the groups and properties to the stream using the provided XmlWriter.
        /// </summary>
        /// <param name="writer">The XmlWriter to use to serialize the groups and properties</param>
        protected void DoWriteGroups(XmlWriter writer)
        {
            writer.WriteStartElement("Groups");
            foreach (PropertyGroup g in groups)
            {
                writer.WriteStartElement("Group");
                g.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Reads the groups and properties from the xml stream using the provided XmlReader.
        /// </summary>
        /// <param name="reader">The reader to use to deserialize the groups and properties</param>
        protected void DoReadGroups(XmlReader reader)
        {
            // Make sure we have the group collection.
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "Groups")
            {
                reader.ReadStartElement("Groups");

                // Read all groups.
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    PropertyGroup g = new PropertyGroup();
                    g.ReadXml(reader);
                    groups.Add(g);
                }

                // Read end-element of groups.
                reader.ReadEndElement();
            }
        }
    }
}
