using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace Valdero
{
    /// <summary>
    /// A serializable and XML-compatible dictionary that uses the XmlSerializer
    /// to serialize the key/value pairs.
    /// </summary>
    /// <remarks>
    /// We use this format for single keys/values since the XmlSerializer can't
    /// serialize structs implementing ISerializable (such as DictionaryEntry). To
    /// use single values, we need to create a struct with [XmlElement("...")]. 
    /// This works, but requires another struct.
    /// </remarks>
    [XmlRoot("Items")]
    public class XmlSerializableDictionary<TKey, TValue> :
        Dictionary<TKey, TValue>, IXmlSerializable
    {
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            // IXmlSerializable requires this member. Returning null leaves schema generation to
            // the caller.
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Must be read before Read() moves past the element. After that, an empty <Items/> can
            // no longer be told apart.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();
            if (wasEmpty)
                return;

            XmlSerializer keyserializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueserializer = new XmlSerializer(typeof(TValue));

            // Each entry must be an Item holding Key then Value, in that order. Any other element
            // makes the Read calls throw.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("Item");
                reader.ReadStartElement("Key");
                TKey key = (TKey)keyserializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("Value");
                TValue value = (TValue)valueserializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws ArgumentException on a repeated key, so XML with duplicate keys fails
                // to load.
                Add(key, value);
                reader.ReadEndElement();
                // Skips whitespace between items, so the loop test sees the next Item or the
                // closing tag.
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        /// <summary>
        /// The enclosing Items element is written by the caller; only the entries are written here,
        /// in the dictionary's enumeration order.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer keyserializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueserializer =
                new XmlSerializer(typeof(TValue));

            foreach (TKey key in Keys)
            {
                writer.WriteStartElement("Item");

                writer.WriteStartElement("Key");
                keyserializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("Value");
                TValue value = this[key];
                valueserializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
    }


}
