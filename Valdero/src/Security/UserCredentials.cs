using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Valdero.Security
{
    /// <summary>
    /// A user's name and password, with the groups the user belongs to. It is the credential a
    /// client configuration file names in its UserCredential element, written as
    /// &lt;UserCredentials username="..." password="..."/&gt;.
    /// </summary>
    [Serializable]
    [XmlRoot("UserCredentials")]
    public class UserCredentials : ICredential, IXmlSerializable
    {
        private string username;
        private string password;
        private string fullName;
        private string description;
        private List<string> groups = new List<string>();

        public UserCredentials()
        {
        }

        public UserCredentials(string username, string password)
        {
            this.username = username;
            this.password = password;
        }

        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>
        /// Gets or sets the groups of the user; never null.
        /// </summary>
        public List<string> Groups
        {
            get { return groups; }
            set { groups = value ?? new List<string>(); }
        }

        #region ICredential Members

        /// <summary>
        /// Gets or sets the identifier of the credential: the user name.
        /// </summary>
        public object Id
        {
            get { return username; }
            set { username = value as string; }
        }

        /// <summary>
        /// Two user credentials are equal when user name and password are.
        /// </summary>
        public bool AreEqual(ICredential credential)
        {
            UserCredentials other = credential as UserCredentials;
            return other != null && other.username == username && other.password == password;
        }

        public byte[] ToByte()
        {
            return IOUtil.Serialize(this);
        }

        public ICredential FromByte(byte[] byteData)
        {
            return IOUtil.Deserialize(byteData) as ICredential;
        }

        #endregion

        #region IXmlSerializable Members

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            username = reader.GetAttribute("username");
            password = reader.GetAttribute("password");
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!isEmpty)
            {
                reader.ReadEndElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("username", username);
            writer.WriteAttributeString("password", password);
        }

        #endregion
    }
}
