using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Melradex.Services.Basic.ResponseStructs;

namespace Melradex.Core.Common.Serialize
{
    /// <summary>
    /// Single key/value pair written as KeyValuePair &gt; Key, Value.
    /// </summary>
    [Serializable]
    [XmlRoot(NODE_NAME_XML_ROOT)]
    public class SerializableKeyValuePair : ISerializableKeyValuePair
    {
        private const string NODE_NAME_XML_ROOT = "KeyValuePair";
        private const string NODE_NAME_KEY = "Key";
        private const string NODE_NAME_VALUE = "Value";
        private string _key;
        private Object _value;

        public SerializableKeyValuePair(string key, object value)
        {
            _key = key;
            _value = value;
        }

        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
            }
        }

        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the instance before
        /// ReadXml.
        /// </summary>
        public SerializableKeyValuePair()
        {
            // the serializer needs the item with an empty constructor

        }

        #region IXmlSerialization Implementation

        public void ReadXml(XmlReader reader)
        {
            try
            {
                if (reader != null)
                {
                    // An empty element carries no pair, so Key and Value stay as they were.
                    if (!reader.IsEmptyElement)
                    {
                        reader.Read();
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
                throw new ArgumentException("Error creating SerializableKeyValuePair ", ex);
            }
        }

        /// <summary>
        /// Private method. Reads a KeyValuePair from an XmlReader
        /// </summary>
        /// <param name="reader">XmlReader containing the element to read</param>
        private void ReadKeyValuePair(XmlReader reader)
        {
            // Enters the inner KeyValuePair element that WriteXml writes, then expects Key then
            // Value as its children, in that order.
            reader.ReadStartElement(SerializableKeyValuePair.NODE_NAME_XML_ROOT);
            var key = SerializableKeyValuePair.ReadElement(reader, SerializableKeyValuePair.NODE_NAME_KEY);
            var value = SerializableKeyValuePair.ReadElement(reader, SerializableKeyValuePair.NODE_NAME_VALUE);
            try
            {
                // Read values are always strings, whatever type they had when written.
                Key = key;
                Value = value;
            }
            catch 
            {
            }
            // Consumes the closing tag of the inner element, so the caller's loop then reaches
            // the next node.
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

        /// <summary>
        /// Write an object to an XmlWriter
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                if (writer != null)
                {
                    // Writes a nested KeyValuePair element inside whatever root element the caller
                    // opened.
                    WriteKeyValuePair(writer, Key, Value);
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Error creating SerializableKeyValuePair ", ex);
            }
        }

        /// <summary>
        /// Local helper method.  Writes the key and value to the writer as a KeyValuePair element
        /// </summary>
        /// <param name="writer">XmlWriter</param>
        private static void WriteKeyValuePair(XmlWriter writer, string key, object val)
        {
            writer.WriteStartElement(SerializableKeyValuePair.NODE_NAME_XML_ROOT);
            SerializableKeyValuePair.WriteElement(writer, SerializableKeyValuePair.NODE_NAME_KEY, key);
            SerializableKeyValuePair.WriteElement(writer, SerializableKeyValuePair.NODE_NAME_VALUE, val);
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
