using System;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Valdero
{
    /// <summary>
    /// This class contains some common methods for xml processing.
    /// </summary>
    public static class XmlUtil
    {
        /// <summary>
        /// Serialize a given object into XML text
        /// </summary>
        /// <param name="obj">the object to serialize</param>
        /// <returns>a string containing XML text</returns>
        public static string ConvertObjectToXml(object obj)
        {
            MemoryStream stream = new MemoryStream();

            XmlWriterSettings settings = new XmlWriterSettings();
            // The parameterless UTF8Encoding emits no byte-order mark, so the decoded string does
            // not start with one.
            settings.Encoding = new UTF8Encoding();

            XmlWriter writer = XmlWriter.Create(stream, settings);
            // Built from the runtime type, so a derived object serializes as itself. A null obj
            // throws here.
            XmlSerializer xmlserial = new XmlSerializer(obj.GetType());
            xmlserial.Serialize(writer, obj);

            return Encoding.UTF8.GetString(stream.ToArray());
        }

        /// <summary>
        /// Deserialize a given XML text into an object
        /// </summary>
        /// <param name="xml">the XML text to deserialize</param>
        /// <param name="type">the type of the object to create</param>
        /// <returns>the deserialized object</returns>
        public static object ConvertXmlToObject(string xml, Type type)
        {
            StringReader sreader = new StringReader(xml);
            XmlReader reader = XmlReader.Create(sreader);

            // The root element must match what this type's serializer expects, otherwise
            // Deserialize throws InvalidOperationException.
            XmlSerializer xmlserial = new XmlSerializer(type);

            return xmlserial.Deserialize(reader);
        }

        public static string ConvertXmlToString(XmlDocument document)
        {
            StringWriter stringWriter = new StringWriter();
            XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
            document.WriteTo(xmlTextWriter);

            return stringWriter.ToString();
        }

        public static XmlDocument ConvertStringToXml(string xml)
        {
            XmlDocument document = new XmlDocument();
            // A null resolver stops the parser from fetching external DTDs or entities the
            // document references.
            document.XmlResolver = null;
            document.LoadXml(xml);

            return document;
        }

        public static XmlDocument LoadXmlFromFile(string filePath)
        {
            XmlDocument document = new XmlDocument();
            // Same as ConvertStringToXml: no external resources are resolved while loading.
            document.XmlResolver = null;
            document.Load(filePath);

            return document;
        }
    }
}
