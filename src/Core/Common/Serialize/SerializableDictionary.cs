using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using Melradex.Services.Basic.ResponseStructs;

namespace Melradex.Core.Common.Serialize
{
    /// <summary>
    /// Converts between a string-keyed dictionary and XML of the form Dictionary &gt; KeyValuePair
    /// &gt; Key, Value. Values are written as typed text but always read back as strings.
    /// </summary>
    [Serializable]
    [XmlRoot(NODE_NAME_XML_ROOT)]
    public class SerializableDictionary : Dictionary<string, object>, IXmlSerializable
    {
        private const string NODE_NAME_XML_ROOT = "Dictionary";
        private const string NODE_NAME_KEY_VALUE_PAIR = "KeyValuePair";
        private const string NODE_NAME_KEY = "Key";
        private const string NODE_NAME_VALUE = "Value";

        public SerializableDictionary()
        {
        }

        /// <summary>
        /// Needed by the binary serialization that [Serializable] on a Dictionary subclass relies
        /// on; without it deserializing this type through ISerializable fails.
        /// </summary>
        protected SerializableDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        // Constructor to support conversion of base dictionary to this type.
        public SerializableDictionary(IEnumerable<KeyValuePair<string, object>> otherDictionary)
        {
            // A null source yields an empty dictionary rather than throwing.
            if (otherDictionary == null)
            {
                return;
            }
            foreach (var pair in otherDictionary)
            {
                // Add throws on a duplicate key, so a source with repeated keys stops construction
                // at the second one.
                Add(pair.Key, pair.Value);
            }
        }

        #region IXmlSerialization Implementation

        public void ReadXml(XmlReader reader)
        {
            try
            {
                if (reader != null)
                {
                    // An empty element such as <Dictionary/> has no children and no end tag, so
                    // reading it as a container would run past it.
                    if (!reader.IsEmptyElement)
                    {
                        reader.Read();
                        while (reader.NodeType != XmlNodeType.EndElement)
                        {
                            this.ReadKeyValuePair(reader);
                            // Skips whitespace between pairs so the loop test sees the next
                            // element or the closing tag.
                            reader.MoveToContent();
                        }
                        reader.ReadEndElement();
                    }
                    else
                    {
                        // Moves past the empty element, so the enclosing reader goes on after it.
                        reader.Read();
                    }
                }
            }
            catch (Exception ex)
            {
                // Every reading failure, including malformed XML, reaches callers as
                // ArgumentException with the cause inside.
                throw new ArgumentException("Error creating SerializableDictionary from string", ex);
            }
        }

        /// <summary>
        /// Private method. Reads a KeyValuePair from an XmlReader
        /// </summary>
        /// <param name="reader">XmlReader containing the element to read</param>
        private void ReadKeyValuePair(XmlReader reader)
        {
            reader.ReadStartElement(SerializableDictionary.NODE_NAME_KEY_VALUE_PAIR);
            var key = SerializableDictionary.ReadElement(reader, SerializableDictionary.NODE_NAME_KEY);
            var value = SerializableDictionary.ReadElement(reader, SerializableDictionary.NODE_NAME_VALUE);
            // A repeated key in the XML overwrites the earlier value instead of throwing, so the
            // last one wins.
            if (this.ContainsKey(key))
            {
                this[key] = value;
            }
            else
            {
                this.Add(key, value);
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
            // Requires the element to be named exactly elementName and to come in this order; Key
            // must precede Value.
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
                    // Only pair elements are written; the root element itself is written by the
                    // caller, as IXmlSerializable expects.
                    foreach (var key in base.Keys)
                    {
                        var val = base[key];
                        WriteKeyValuePair(writer, key, val);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Error creating SerializableDictionary from string", ex);
            }
        }

        private static void WriteKeyValuePair(XmlWriter writer, string key, object val)
        {
            writer.WriteStartElement(SerializableDictionary.NODE_NAME_KEY_VALUE_PAIR);
            SerializableDictionary.WriteElement(writer, SerializableDictionary.NODE_NAME_KEY, key);
            SerializableDictionary.WriteElement(writer, SerializableDictionary.NODE_NAME_VALUE, val);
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
            // WriteValue accepts only simple values; a complex object makes it throw, which
            // surfaces as ArgumentException. Null is written as an empty string.
            writer.WriteValue(elementValue ?? string.Empty);
            writer.WriteEndElement();
        }

        public XmlSchema GetSchema()
        {
            return null;
        }


        #endregion
        
        /// <summary>
        /// This method concatenates all keys and values of the dictionary into a single string.
        /// </summary>
        /// <returns></returns>
        public string GetUniqueSequence()
        {
            // Keys and values are joined with no separator, so "ab"+"c" and "a"+"bc" give the same
            // text, and the order follows dictionary enumeration.
            StringBuilder s = new StringBuilder();
            foreach(KeyValuePair<string , object> pair in this)
            {
                s.Append(pair.Key);
                s.Append(pair.Value);
            }
            return s.ToString();
        }


    }
}
