using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Net.Sockets;
using System.Security;
using Valdero.Security;
using System.Diagnostics;
using System.Net;
using System.IO;

namespace Valdero.Entity 
{

    /// <summary>
    /// Client configuration persisted as an XML document rooted at "Valdero", with custom ReadXml and
    /// WriteXml logic.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "Valdero")]
    public class Configuration : ConfigurationBase
    {
        private static readonly Logger logger = new Logger();

        private QoS qos;
        /// <summary>
        /// Defaults: file staging on, single submission, automatic resubmission, and a 1000 polling
        /// interval.
        /// </summary>
        private bool useFileTransfer = true;
        private bool bSingleSubmission = true;
        private ResubmitMode resubmitMode = ResubmitMode.AUTO;
        private int pollingTime = 1000;
        private string workspace;
        private ICredential userCredential;
        private Uri schedulerUri;
        private bool bShareOutputDirectory = false;
        private bool bLogMessages = false;
        /// <summary>
        /// The storage buckets group is created once and exposed read-only, so callers change its
        /// contents rather than replace it.
        /// </summary>
        private PropertyGroup storageBuckets = new PropertyGroup("StorageBuckets");
        private List<Software> requirements = new List<Software>();

        public Configuration()
            : base()
        {
            string hostname = "localhost";
            // A host name lookup failure is logged rather than thrown, so construction always
            // succeeds and falls back to "localhost".
            try
            {
                hostname = Dns.GetHostName();
            }
            catch(SocketException se)
            {
                logger.Warn("Configuration: could not resolve local host name, using \"localhost\".", se);
            }
            catch(SecurityException se)
            {
                logger.Warn("Configuration: could not query DNS for security reasons, using \"localhost\".", se);
            }
            this.schedulerUri = new UriBuilder("tcp", hostname, 9090, "Valdero").Uri;
            this.workspace = System.IO.Directory.GetCurrentDirectory();
        }

        #region Static methods..
        /// <summary>
        /// Returns available configuration. If none available, return a 
        /// default configuration.
        /// </summary>
        public static Configuration GetConfiguration()
        {
            // Loads the process-specific data file. Only a missing file falls back to defaults; a
            // malformed file still propagates its exception.
            string file = Util.GetDataPathByProcess(String.Empty, false);
            Configuration config = null;
            try
            {
                config = GetConfiguration(file);
            }
            catch (FileNotFoundException e)
            {
                logger.Warn(String.Format("Configuration: Error loading configuration.[Msg:{0}, Type:{1}] Getting defaults", e.Message, e.GetType().FullName), e);
                config = new Configuration();
            }

            return config;
        }

        /// <summary>
        /// Reads the specified file and builds the configuration
        /// from it if found
        /// </summary>
        /// <param name="path">full path to configuration file</param>
        /// <exception cref="System.ArgumentException">If path is null or empty</exception>
        /// <exception cref="System.IO.FileNotFoundException">If file does not exist</exception>
        /// <returns>configuration instance</returns>
        public static Configuration GetConfiguration(string path)
        {
            Configuration config = null;
            // The exception names "configPath" as the argument, not "path".
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentException("The configuration path is null or empty.",
                    "configPath");
            }

            if (!File.Exists(path))
            {
                throw new FileNotFoundException(String.Format("Could not find the configuration file [path: {0}]", path));
            }

            Type type = typeof (Configuration);
            // FileShare.None locks out other readers and writers while the file is deserialized.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                Stopwatch watch = Stopwatch.StartNew();
                XmlSerializer serializer = new XmlSerializer(type);
                // The logged time covers only serializer construction, and Milliseconds is just
                // the millisecond component of the span, not its total.
                logger.Debug("Configuration: [XmlSerialiser: {0}ms, Type: {1}]", watch.Elapsed.Milliseconds, type.Name);
                config = (Configuration)serializer.Deserialize(stream);
            }
            return config;
        }
        #endregion

        /// <summary>
        /// Gets qos.
        /// </summary>
        public QoS QoS
        {
            get { return qos; }
            set { qos = value; }
        }

        /// <summary>
        /// When true (the default) enables the use of staging activities to
        /// transfer files instead of remoting.
        /// </summary>
        public virtual bool UseFileTransfer
        {
            get { return this.useFileTransfer; }
            set { this.useFileTransfer = value; }
        }

        /// <summary>
        /// Workspace for user storing application data at client side
        /// </summary>
        public virtual string Workspace
        {
            get { return this.workspace; }
            set
            {
                // An empty string is accepted; only null is rejected.
                if (value == null)
                {
                    throw new ArgumentNullException("Workspace user directory cannot be set to null!", 
                        "Workspace");
                }
                this.workspace = value; 
            }
        }


        /// <summary>
        /// Credential for logging into a secure server
        /// </summary>
        public virtual ICredential UserCredential
        {
            get { return this.userCredential; }
            set { this.userCredential = value; }
        }

        /// <summary>
        /// Single work unit submission mode.
        /// If true, Application class allows only one submission of work units.
        /// If false, Application class allows multiple executes.
        /// </summary>
        public virtual bool SingleSubmission
        {
            get { return this.bSingleSubmission; }
            set { this.bSingleSubmission = value; }
        }

        /// <summary>
        /// Resubmission mode defines how the Application instance manages the
        /// work unit resubmission when the failure is occurred.
        /// If true, AUTO, work units are resubmitted automatically.
        /// If false, MANUAL, a user can resubmit the work units.
        /// </summary>
        public virtual ResubmitMode ResubmitMode
        {
            get { return this.resubmitMode; }
            set
            {
                // INHERIT is a valid enum value but is refused here; only AUTO and MANUAL may be
                // stored.
                if (value == ResubmitMode.INHERIT)
                {
                    throw new ArgumentException("Configuration only supports AUTO or MANUAL mode");
                }
                else
                {
                    this.resubmitMode = value;
                }
            }
        }

        /// <summary>
        /// Gets or Sets the polling time for querying status of the application.
        /// </summary>
        public virtual int PollingTime
        {
            get { return this.pollingTime; }
            set { this.pollingTime = value; }
        }

        /// <summary>
        /// The URI at which the Valdero daemon is listening to.
        /// The format is tcp://hostname:port/remoting URI, thus for example
        /// tcp://myhost:9090/Valdero
        /// </summary>
        public virtual Uri SchedulerUri
        {
            set { this.schedulerUri = value; }
            get { return this.schedulerUri; }
        }

        /// <summary>
        /// Share the output directory for all the work units within the application,
        /// if set to true. Default is false.
        /// </summary>
        public bool ShareOutputDirectory
        {
            get { return this.bShareOutputDirectory; }
            set { this.bShareOutputDirectory = value; }
        }

        
        /// <summary>
        /// Setting this also flips the process-wide MessageDispatcher flag, so the last
        /// configuration assigned wins for every instance. Reading from XML assigns the field
        /// directly and skips this side effect.
        /// </summary>
        public virtual bool LogMessages
        {
            get { return this.bLogMessages; }
            set { 
                this.bLogMessages = value;
                MessageDispatcher.LogMessages = bLogMessages;
            }
        }
        
        /// <summary>
        /// Bucket for storage service attachments
        /// </summary>
        public PropertyGroup StorageBuckets
        {
            get { return this.storageBuckets; }
        }


        /// <summary>
        /// Add a Software requirement for the Application. Add multiple 
        /// requirements as required.
        /// If you alter the Requirements list, be sure to clone and re-set it
        /// to force the Application to pick up the changes.
        /// </summary>
        /// <param name="software">Required software</param>
        public void AddLegacyRequirement(Software software)
        {
            // Duplicates are skipped according to Software.Equals.
            if (!requirements.Contains(software))
            {
                requirements.Add(software);
            }
        }

        /// <summary>
        /// Add a Software requirement for the Application.
        /// If you alter the Requirements list, be sure to clone and re-set it
        /// to force the Application to pick up the changes.
        /// </summary>
        /// <param name="vendor">Vendor name of the Software</param>
        /// <param name="name">Software name</param>
        /// <param name="majorVersion">Major version</param>
        /// <param name="minorVersion">Minor version</param>
        public void AddLegacyRequirement(string vendor, string name,
            int majorVersion, int minorVersion)
        {
            Software software = new Software(name, vendor, majorVersion, minorVersion);
            this.AddLegacyRequirement(software);
        }

        /// <summary>
        /// Obtains a list of requirements for the Configuration Valdero Cloud to
        /// execute the work.
        /// </summary>
        public List<Software> Requirements
        {       
            get { return this.requirements; }
            // A null assignment is ignored, so the list is never null through this setter.
            internal set {
                if (value != null)
                {
                    this.requirements = value;     
                }            
            }
        }

        /// <summary>
        /// Gets a string value representing the legacy software requirement
        /// what can be used to build a new requirement on the master side.
        /// </summary>
        public string LegacyRequirement
        {
            // One line per requirement, in list order; an empty list yields an empty string.
            get {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                foreach (Software soft in this.requirements)
                {
                    builder.AppendLine(soft.ToString());
                }
                return builder.ToString();
            }
        }

        #region IXmlSerializable members

        /// <summary>
        /// Compares workspace, polling time, log flag, submission and resubmit modes, credential,
        /// scheduler URI and groups. UseFileTransfer, ShareOutputDirectory, QoS, requirements and
        /// buckets are not compared, and GetHashCode is not overridden here.
        /// </summary>
        public override bool Equals(object obj)
        {
            Configuration o = obj as Configuration;

            if (null == o) {
                return false;
            }

            // check credential
            ICredential crOuter = o.UserCredential;
            if ( (this.userCredential == null && crOuter != null) ||
                (this.userCredential != null && crOuter == null))
            {
                return false;
            }
            // Both credentials are null or both are set at this point, so null means equal.
            bool bCrOuter = ( ( this.userCredential == null ) || 
                this.userCredential.AreEqual(crOuter) );

            // check scheduler uri
            Uri schedulerUriOuter = o.SchedulerUri;
            if ( (this.schedulerUri == null && schedulerUriOuter != null) ||
                (this.schedulerUri != null && schedulerUriOuter == null))
            {
                return false;
            }
            bool bSchedulerUriOuter = ((schedulerUri == null) ||
                schedulerUri.Equals(schedulerUriOuter));

            // check groups
            bool bGropups = CheckGroups( o.groups );

            return ( this.workspace == o.workspace ) && 
                ( this.pollingTime == o.pollingTime ) && 
                ( this.bLogMessages == o.bLogMessages ) && 
                ( this.bSingleSubmission == o.bSingleSubmission ) && 
                ( this.resubmitMode == o.resubmitMode ) && 
                bCrOuter && bSchedulerUriOuter && bGropups;
        }
        #endregion


        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }
        
        /// <summary>
        /// The elements must appear in the same order WriteXml emits them. Workspace, ResubmitMode,
        /// PollingTime and LogMessages are mandatory, while UseFileTransfer, SingleSubmission,
        /// SchedulerUri, UserCredential and Requirements may be absent.
        /// </summary>
        public override void ReadXml(System.Xml.XmlReader reader)
        {
            // deserialize data members
            /* since the nodeview will access the top element of the xml,
             * we just need to skip the configuration element
             */
            reader.ReadStartElement();

            // deserialize UseFileTransfer element
            if (reader.Name == "UseFileTransfer")
            {
                // ReadContentAsBoolean accepts the XML forms "true", "false", "1" and "0".
                if (reader.MoveToAttribute("value"))
                {
                    this.useFileTransfer = reader.ReadContentAsBoolean();
                    // MoveToAttribute left the reader on the attribute; ReadStartElement moves
                    // back to the element and steps past it.
                    reader.ReadStartElement();
                }
                else
                {
                    throw new XmlException("Expected attribute \"value\" of type bool, for the element UseFileTransfer");
                }
            }

            // deserialize work space element
            if (reader.Name == "Workspace")
            {
                if (reader.MoveToAttribute("value"))
                {
                    this.workspace = reader.ReadContentAsString();
                    reader.ReadStartElement();
                }
                else
                {
                    throw new XmlException("Expected attribute \"value\" of type string, for the element Workspace");
                }
            }
            else
            {
                throw new XmlException(String.Format("Expected tag \"Workspace\" instead of tag \"{0}\"", reader.Name));
            }

            // read single submission element
            if (reader.Name == "SingleSubmission")
            {
                if (reader.MoveToAttribute("value"))
                {
                    this.bSingleSubmission = reader.ReadContentAsBoolean();
                    reader.ReadStartElement();
                }
                else
                {
                    throw new System.Xml.XmlException("Expected attribute \"value\" of type boolean, for the tag \"SingleSubmission\"");
                }
            }

            // read resubmission mode element
            if (reader.Name == "ResubmitMode")
            {
                if (reader.MoveToAttribute("value"))
                {
                    string val = reader.ReadContentAsString();
                    if (val != "AUTO" && val != "MANUAL")
                    {
                        throw new XmlException("Allowed parameters for attribute mode are \"AUTO\" and \"MANUAL\"");
                    }
                    // The value is matched case-sensitively, which matches the upper-case names
                    // WriteXml emits through the enum ToString.
                    this.resubmitMode = (val == "AUTO") ? ResubmitMode.AUTO : ResubmitMode.MANUAL;
                    reader.ReadStartElement();
                }
                else
                {
                    throw new XmlException("Expected attribute \"value\" of type string [\"AUTO\",\"MANUAL\"], "+
                        "for the element ResubmitMode");
                }
            }
            else
            {
                throw new XmlException(String.Format("Expected tag \"ResbmitMode\" instead of tag \"{0}\"", 
                    reader.Name));
            }

            // read pollingTime element
            if (reader.Name == "PollingTime")
            {
                if (reader.MoveToAttribute("value"))
                {
                    this.pollingTime = reader.ReadContentAsInt();
                    reader.ReadStartElement();
                }
                else
                {
                    throw new System.Xml.XmlException("Expected attribute \"value\" of type integer, for the element PollingTime");
                }
            }
            else
            {
                throw new System.Xml.XmlException(String.Format("Expected tag \"PollingTime\" instead of tag \"{0}\"", reader.Name));
            }

            // read logMessages element
            if (reader.Name == "LogMessages")
            {
                if (reader.MoveToAttribute("value"))
                {
                    this.bLogMessages = reader.ReadContentAsBoolean();
                    reader.ReadStartElement();
                }
                else
                {
                    throw new XmlException("Expected attribute \"value\" of type boolean, for the element LogMessages");
                }
            }
            else
            {
                throw new XmlException(String.Format("Expected tag \"LogMessages\" instead of tag \"{0}\"", reader.Name));
            }


            // read optional SchedulerUri element
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "SchedulerUri")
            {
                if (reader.MoveToAttribute("value"))
                {
                    // Throws UriFormatException for a malformed value.
                    this.schedulerUri = new Uri(reader.ReadContentAsString());
                    reader.ReadStartElement();
                }
                else
                {
                    throw new XmlException("Expected attribute value of type string, for the element SchedulerUri");
                }
            }

            // read optional UserCredential element
            if (reader.NodeType == XmlNodeType.Element && reader.Name == "UserCredential")
            {
                // The credential type is built from the "type" attribute alone through
                // Type.GetType. The "assembly" attribute is required but only used in the error
                // message, so the type must be resolvable from the loaded assemblies.
                if (reader.MoveToAttribute("type"))
                {
                    string type = reader.ReadContentAsString();
                    if (reader.MoveToAttribute("assembly"))
                    {
                        string assembly = reader.ReadContentAsString();
 
                        try
                        {
                            // Requires a public parameterless constructor; any failure here,
                            // including a null type, is wrapped in an XmlException below.
                            object o = Activator.CreateInstance(Type.GetType(type));
                            if (!(o is ICredential))
                            {
                                throw new Exception(String.Format("Type {0} in assembly {1} does not implement Valdero.Security.ICredential",
                                    type, assembly));
                            }
                            // Steps into UserCredential so the reader sits on the inner element
                            // that WriteXml wrote.
                            reader.ReadStartElement();

                            // now check if the IXMLSerializable interface is supported, if 
                            // so then just let the type serialize/deserialize itself
                            // else use the XmlSerializer typed by the type object
                            IXmlSerializable xmls = o as IXmlSerializable;
                            if (xmls != null)
                            {
                                xmls.ReadXml(reader);
                            }
                            else
                            {
                                XmlSerializer serializer = new XmlSerializer(o.GetType());
                                o = serializer.Deserialize(reader);
                            }

                            this.userCredential = o as ICredential;                                 
                            reader.ReadEndElement();
                        }
                        catch (Exception e)
                        {
                            throw new XmlException("Could not read UserCredential element", e);
                        }
                    }
                    else
                    {
                        throw new XmlException("Expected attribute assembly of type string"
                            + "\tfor the element UserCredential");
                    }
                }
                else
                {
                    throw new XmlException("Expected attribute assembly of type string"
                        + "\tfor the element UserCredential");
                }
            }

            // read requirement section
            if ( reader.NodeType == XmlNodeType.Element && reader.Name == "Requirements")
            {
                reader.ReadStartElement("Requirements");
                // Each Software element must be empty and carry integer version attributes;
                // int.Parse throws on a missing or non-numeric attribute.
                while ( reader.NodeType != XmlNodeType.EndElement )
                {
                    if ( reader.NodeType == XmlNodeType.Element && reader.Name == "Software" ) 
                    {
                        Software soft = new Software();
                        soft.Name = reader.GetAttribute("name");
                        soft.Vendor = reader.GetAttribute("vendor");
                        soft.MajorVersion = int.Parse( reader.GetAttribute("majorVersion") );
                        soft.MinorVersion = int.Parse( reader.GetAttribute("minorVersion") );

                        // Parsed entries are appended to any existing requirements, so loading
                        // into a populated instance accumulates duplicates.
                        if (this.requirements == null)
                        {
                            this.requirements = new List<Software>();
                        }
                        this.requirements.Add(soft);

                        // Read rather than ReadStartElement assumes a self-closing Software
                        // element; one with child content would misalign the loop.
                        reader.Read();
                    }
                    else
                    {
                        throw new XmlException("Expected element Software.");
                    }
                }
                
                reader.ReadEndElement();
            }
            
            // end of specific config section

            // read the new valdero groups
            this.DoReadGroups(reader);

            // end of read
        }

        public override void WriteXml(System.Xml.XmlWriter writer)
        {
            // serialize the UseFileTransfer element
            writer.WriteStartElement("UseFileTransfer");
            // Lowercased so the output is a valid xs:boolean that ReadContentAsBoolean accepts.
            writer.WriteAttributeString("value", useFileTransfer.ToString().ToLower());
            writer.WriteEndElement();

            // serialize Workspace element
            writer.WriteStartElement("Workspace");
            // A null workspace cannot occur through the setter, though the constructor path relies
            // on GetCurrentDirectory.
            writer.WriteAttributeString("value", this.workspace);
            writer.WriteEndElement();

            // serialize single submission
            writer.WriteStartElement("SingleSubmission");
            writer.WriteAttributeString("value", bSingleSubmission ? "true" : "false");
            writer.WriteEndElement();

            // serialize resubmission mode
            writer.WriteStartElement("ResubmitMode");
            writer.WriteAttributeString("value", this.resubmitMode.ToString());
            writer.WriteEndElement();

            // serialize polling time
            writer.WriteStartElement("PollingTime");
            writer.WriteAttributeString("value", this.pollingTime.ToString());
            writer.WriteEndElement();

            // serialize log messages
            writer.WriteStartElement("LogMessages");
            writer.WriteAttributeString("value", this.bLogMessages ? "true" : "false");
            writer.WriteEndElement();

            // serialize scheduler uri
            if (this.schedulerUri != null)
            {
                writer.WriteStartElement("SchedulerUri");
                writer.WriteAttributeString("value", this.schedulerUri.AbsoluteUri);
                writer.WriteEndElement();
            }

            // serialize optional element
            if (userCredential != null)
            {
                // serialize the UserCredential element
                writer.WriteStartElement("UserCredential");
                Type type = userCredential.GetType();
                
                // write type and assembly name and version
                writer.WriteAttributeString("type", type.FullName);
                // The full assembly name is written for information; ReadXml resolves the type
                // from the "type" attribute.
                writer.WriteAttributeString("assembly", type.Assembly.GetName().FullName);
                
                // serialize the credential object
                IXmlSerializable xmls = userCredential as IXmlSerializable;
                if (xmls != null)
                {
                    // The inner element uses the credential type's XmlRoot name when present,
                    // otherwise "Instance"; ReadXml skips it without checking the name.
                    string elementName = "Instance";
                    object[] attrs = type.GetCustomAttributes(false);
                    if (attrs.Length > 0)
                    {
                        foreach (object o in attrs )
                        {
                            XmlRootAttribute root = o as XmlRootAttribute;
                            if ( root != null )
                            {
                                elementName = root.ElementName;
                                break;
                            }
                        }
                    }
                    writer.WriteStartElement(elementName);
                    xmls.WriteXml( writer );
                    writer.WriteEndElement();
                }
                else
                {
                    XmlSerializer serializer = new XmlSerializer(type);
                    serializer.Serialize(writer, userCredential);
                }

                writer.WriteEndElement();
            }

            // write requirements section
            if ( this.requirements.Count > 0 )
            {
                writer.WriteStartElement("Requirements");

                foreach( Software soft in this.requirements )
                {
                    writer.WriteStartElement("Software");
                    writer.WriteAttributeString("name", soft.Name);
                    writer.WriteAttributeString("vendor", soft.Vendor);
                    writer.WriteAttributeString("majorVersion", soft.MajorVersion.ToString());
                    writer.WriteAttributeString("minorVersion", soft.MinorVersion.ToString());
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            // the specified elements must stand alone
            base.DoWriteGroups(writer);         
        }

        #region private methods..

        /// <summary>
        /// Order-insensitive match with O(n*m) comparisons. Because matches aren't consumed, lists
        /// with duplicates can compare equal despite differing multiplicities, for example [a,a]
        /// against [a,b].
        /// </summary>
        private bool CheckGroups(IList<PropertyGroup> other)
        {
            if (other ==null) { return false; }

            int thisLength = this.groups.Count;
            int otherLength = other.Count;

            if (thisLength != otherLength)
            {
                return false;
            }

            for (int i = 0; i < thisLength; i++)
            {
                bool bGroupEquals = false;
                for (int j = 0; j < otherLength; j++)
                {
                    bGroupEquals = this.groups[i].Equals(other[j]);
                    if (bGroupEquals)
                    {
                        break;
                    }
                }
                if (bGroupEquals == false)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion



    }
}
