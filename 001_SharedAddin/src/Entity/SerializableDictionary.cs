using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SharedAddin.Entity
{
    /// <summary>
    ///     There is no XML serializer for the standard Dictionary class which means it cannot be serialized and deserialized
    ///     using reflection, which is utilized heavily here in the Mail Express addin. This serializable dictionary can be
    ///     serialized using reflection and still provide the methods of a standard Dictionary.
    /// </summary>
    /// <typeparam name="TKey">The type of key to be used.</typeparam>
    /// <typeparam name="TValue">The type of value to be used.</typeparam>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Constructors

        /// <summary>
        ///     Default constructor
        /// </summary>
        public SerializableDictionary()
        {
            // The serializers are created once per instance and reused for every entry. Only this
            // constructor creates them, so any other way of constructing the object would leave
            // them null.
            _keySerializer = new XmlSerializer(typeof (TKey));
            _valueSerializer = new XmlSerializer(typeof (TValue));
        }

        #endregion

        #region Implemented Methods

        /// <summary>
        ///     Performs XML serialization
        /// </summary>
        /// <param name="pWriter">The XML writer used in serialization.</param>
        public void WriteXml(XmlWriter pWriter)
        {
            // Each entry is written as item > key > value, and ReadXml expects exactly that
            // nesting and those element names. The writer does not emit the wrapping element; the
            // caller does.
            foreach (TKey key in Keys)
            {
                pWriter.WriteStartElement(ITEM_ELEMENT_NAME);
                pWriter.WriteStartElement(KEY_ELEMENT_NAME);
                _keySerializer.Serialize(pWriter, key);
                pWriter.WriteEndElement();

                pWriter.WriteStartElement(VALUE_ELEMENT_NAME);
                _valueSerializer.Serialize(pWriter, this[key]);
                pWriter.WriteEndElement();

                pWriter.WriteEndElement();
            }
        }

        /// <summary>
        ///     Performs XML deserialization
        /// </summary>
        /// <param name="pReader">The XML reader used in serialization.</param>
        public void ReadXml(XmlReader pReader)
        {
            // A self-closing element such as an empty dictionary has no children and no end tag,
            // so only the start tag is consumed.
            if (!pReader.IsEmptyElement)
            {
                // Read moves past the wrapper's start tag. The loop then stops at the wrapper's
                // end tag, which is consumed afterwards.
                if (pReader.Read())
                {
                    while (pReader.NodeType != XmlNodeType.EndElement)
                    {
                        pReader.ReadStartElement(ITEM_ELEMENT_NAME);

                        pReader.ReadStartElement(KEY_ELEMENT_NAME);
                        TKey key = (TKey) _keySerializer.Deserialize(pReader);
                        pReader.ReadEndElement();

                        pReader.ReadStartElement(VALUE_ELEMENT_NAME);
                        TValue value = (TValue) _valueSerializer.Deserialize(pReader);
                        pReader.ReadEndElement();

                        // Add throws on a duplicate key, so XML that contains a repeated key fails
                        // to deserialize.
                        Add(key, value);

                        pReader.ReadEndElement();
                        // MoveToContent skips whitespace between items so the end element check
                        // above sees the next real node.
                        pReader.MoveToContent();
                    }
                    pReader.ReadEndElement();
                }
            }
            else
            {
                pReader.Read();
            }
        }

        /// <summary>
        ///     Return an XML schema for the XML element
        /// </summary>
        /// <returns>Always returns null</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        #endregion

        #region Data Members

        /// <summary>
        ///     Constant containing the name of the value used when serialize the XML
        /// </summary>
        private const string VALUE_ELEMENT_NAME = @"value";

        /// <summary>
        ///     Constant containing the name of the item used when serialize the XML
        /// </summary>
        private const string ITEM_ELEMENT_NAME = @"item";

        /// <summary>
        ///     Constant containing the name of the key used when serialize the XML
        /// </summary>
        private const string KEY_ELEMENT_NAME = @"key";

        /// <summary>
        ///     XML Serializer used to serialize the key
        /// </summary>
        private XmlSerializer _keySerializer;

        /// <summary>
        ///     XML Serializer used to serialize the value
        /// </summary>
        private XmlSerializer _valueSerializer;

        #endregion
    }
}
