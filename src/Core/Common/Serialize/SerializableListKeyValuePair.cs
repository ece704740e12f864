using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Melradex.Services.Basic.ResponseStructs;

namespace Melradex.Core.Common.Serialize
{
    /// <summary>
    /// List of key/value pairs. Written as a ListSize element followed by pairs named
    /// KeyValuePair1, KeyValuePair2 and so on, and read back the same way.
    /// </summary>
    [Serializable]
    [XmlRoot(NODE_NAME_XML_ROOT)]
    public class SerializableListKeyValuePair : List<ISerializableKeyValuePair>,  IXmlSerializable
    {
        private const string NODE_NAME_XML_ROOT = "ListKeyValuePair";
        private const string NODE_NAME_KEY_VALUE_PAIR = "KeyValuePair";
        private const string NODE_NAME_KEY = "Key";
        private const string NODE_NAME_VALUE = "Value";
        private const string NODE_NAME_LIST_SIZE = "ListSize"; 
        
        /// <summary>
        /// Kept apart from the list items this class inherits; the serializer methods use the
        /// inherited items, not this field.
        /// </summary>
        private List<SerializableKeyValuePair> _listKeyVal;

        public SerializableListKeyValuePair()
        {
            _listKeyVal = new List<SerializableKeyValuePair>();
        }

        public SerializableListKeyValuePair(List<SerializableKeyValuePair> otherDictionary)
        {
            _listKeyVal = new List<SerializableKeyValuePair>();
            // Each pair is copied into a new item of this list, so later changes to the source
            // pairs do not show here. A null source throws.
            foreach (var pair in otherDictionary)
            {
                Add(new SerializableKeyValuePair(pair.Key, pair.Value));
            }
        }

        public List<SerializableKeyValuePair> KeyValue
        {
            get
            {
                return _listKeyVal;
            }

            set
            {
                _listKeyVal = value;
            }
        }

        #region IXmlSerialization Implementation

        public void ReadXml(XmlReader reader)
        {
            try
            {
                if (reader != null)
                {
                    if (!reader.IsEmptyElement)
                    {
                        // Moves into the first child, the ListSize, which the pairs follow; the
                        // loop then runs until the root's closing tag.
                        reader.Read();
                        SerializableListKeyValuePair.ReadElement(reader, SerializableListKeyValuePair.NODE_NAME_LIST_SIZE);
                        reader.MoveToContent();
                        while (reader.NodeType != XmlNodeType.EndElement)
                        {
                            this.ReadKeyValuePair(reader);
                            reader.MoveToContent();
                        }
                        reader.ReadEndElement();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Error creating SerializableListKeyValuePair ", ex);
            }
        }

        /// <summary>
        /// Private method. Reads a KeyValuePair from an XmlReader
        /// </summary>
        /// <param name="reader">XmlReader containing the element to read</param>
        private void ReadKeyValuePair(XmlReader reader)
        {
            // The pair is contained in a numbered KeyValuePair node (KeyValuePair1, ...), so we
            // read that first to position ourselves at the right place.
            reader.ReadStartElement();
            
            var key = SerializableListKeyValuePair.ReadElement(reader, SerializableListKeyValuePair.NODE_NAME_KEY);
            var value = SerializableListKeyValuePair.ReadElement(reader, SerializableListKeyValuePair.NODE_NAME_VALUE);
            try
            {
                // Read values are always strings, whatever type they had when written.
                base.Add(new SerializableKeyValuePair(key, value));
            }
            catch 
            {
            }
            reader.ReadEndElement();

            
        }

        /// <summary>
        /// Local helper method.  Read an element from the reader with the tag elementName
        /// and return its contents as a string
        /// </summary>
        /// <param name="reader">XmlReader</param>
        /// <param name="elementName">string</param>
        /// <returns></returns>
        private static string ReadElement(XmlReader reader, string elementName)
        {
            reader.ReadStartElement(elementName);
            var val = reader.ReadString();
            reader.ReadEndElement();
            return val;
        }

        public int NumberOfElements
        {
            get { return this.Count; }
            // The setter ignores its value; the count always comes from the list items.
            set { return; }
            
        }

        /// <summary>
        /// Write an object to an XmlWriter
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                // Numbering starts at 1, so three pairs become KeyValuePair1 to KeyValuePair3.
                int i = 1;
                if (writer != null)
                {
                    WriteListSize(writer, NumberOfElements);
                    // The cast throws if an item is an ISerializableKeyValuePair of another class;
                    // that surfaces as ArgumentException.
                    foreach (SerializableKeyValuePair pair in this)
                    {
                        WriteKeyValuePair(writer, pair.Key, pair.Value, i);
                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Error creating SerializableListKeyValuePair ", ex);
            }
        }

        private void WriteListSize(XmlWriter writer, int listSize)
        {
            WriteElement(writer, SerializableListKeyValuePair.NODE_NAME_LIST_SIZE, listSize);
        }

        /// <summary>
        /// Local helper method.  Writes the key and value to the writer as a numbered KeyValuePair element
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        private static void WriteKeyValuePair(XmlWriter writer, string key, object val, int index)
        {
            // The index is appended to the element name, e.g. KeyValuePair2.
            writer.WriteStartElement(SerializableListKeyValuePair.NODE_NAME_KEY_VALUE_PAIR+index);
            SerializableListKeyValuePair.WriteElement(writer, SerializableListKeyValuePair.NODE_NAME_KEY, key);
            SerializableListKeyValuePair.WriteElement(writer, SerializableListKeyValuePair.NODE_NAME_VALUE, val);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Local helper method. Write a string tag to the writer consisting of elementName as 
        /// the tagName and elementValue as the contents
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        /// <param name="elementName">string</param>
        /// <param name="elementValue">string</param>
        private static void WriteElement(XmlWriter writer, string elementName, object elementValue)
        {
            writer.WriteStartElement(elementName);
            // Null is written as an empty string, which WriteValue takes.
            writer.WriteValue(elementValue ?? string.Empty);
            writer.WriteEndElement();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        #endregion
    }
}
