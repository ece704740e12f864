using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Melradex.Core.Common.Serialize
{
    /// <summary>
    /// Used to serialize (Convert to List of bytes - MELRADEX Objects)
    /// and deserialize (Convert a list of bytes to MELRADEX Objects) XML Strings.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Serializer<T> where T : class
    {
        //Serializer
        private readonly XmlSerializer serializer;

        /// <summary>
        /// XmlSerializer construction is costly and reflects over T, so it is done once per
        /// Serializer instance; a type it cannot handle fails here, not at first use.
        /// </summary>
        public Serializer()
        {
            try
            {
                serializer = new XmlSerializer(typeof(T));
            }

            catch (Exception ex)
            {
                throw new ArgumentException(
                    string.Format("Failed create XmlSerializer for type {0}", typeof(T)),
                    ex);
            }
        }

        /// <summary>
        /// Creates the Deserialized Type
        /// </summary>
        /// <param name="typeAsString">UTF8 strings representing typed values</param>
        /// <returns></returns>
        public T MakeDeserialized(string typeAsString)
        {
            T deserialized;

            // Null and empty text are both refused with ArgumentException, never returned as null.
            if (!string.IsNullOrEmpty(typeAsString))
            {
                //Deserialize the UTF8 bytes -> Returning us to our Type
                try
                {
                    deserialized = this.Deserialize(typeAsString);
                }
                catch (Exception ex)
                {
                    // The message includes the whole input text, which can make it long.
                    throw new ArgumentException(string.Format("Error Serializing from string: {0}. ", typeAsString), ex);
                }
            }
            else
            {
                throw new ArgumentException("MakeDeserialized failed: Argument is null or empty");
            }

            return deserialized;
        }

        private T Deserialize(string message)
        {
            T deserialized;

            object deserializedValue;
            var settings = new XmlReaderSettings
            {
                IgnoreWhitespace = false,
                CheckCharacters = false
            };
            using (TextReader inputStringreader = new StringReader(message))
            {
                using (var reader = XmlReader.Create(inputStringreader, settings))
                {
                    deserializedValue = serializer.Deserialize(reader);
                }
            }
            if (deserializedValue != null)
            {
                // The result can still be null if the XML root maps to a type that is not T.
                deserialized = deserializedValue as T;
            }
            else
            {
                throw new ArgumentException("Type not deserialized");
            }

            return deserialized;
        }

        /// <summary>
        /// Converts a byte stream (UTF8 Strings) into its associated typed values
        /// </summary>
        /// <param name="typeAsStream">Stream containing the Type as strings </param>
        /// <returns></returns>
        public T MakeDeserialized(Stream typeAsStream)
        {
            T deserialized;

            if (typeAsStream != null)
            {
                //Deserialize the UTF8 bytes -> Returning us to our Type
                try
                {
                    deserialized = this.Deserialize(typeAsStream);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("Error deserializing from stream.", ex);
                }
            }
            else
            {
                throw new ArgumentException("MakeDeserialized failed: Argument is null or empty");
            }

            return deserialized;
        }

        /// <summary>
        /// Internal deserializer
        /// </summary>
        /// <param name="stream">Stream containing the Type as strings</param>
        /// <returns></returns>
        private T Deserialize(Stream stream)
        {
            T deserialized;

            // Disposing the StreamReader also closes the caller's stream.
            using (var r = new StreamReader(stream))
            {
                var obj = serializer.Deserialize(r);
                if (obj != null)
                {
                    deserialized = obj as T;
                }
                else
                {
                    throw new ArgumentException("Type not deserialized");
                }
            }
            return deserialized;
        }

        /// <summary>
        /// Converts a TYPED value into an XML string
        /// </summary>
        /// <param name="type">TYPE to Serialize</param>
        /// <returns>A string</returns>
        public string MakeSerialized(T type)
        {
            string serialized;

            if (type != null)
            {
                //Serialize the Type to a string that can be send to an external destination.    
                try
                {

                    serialized = this.Serialize(type);
                }
                catch (Exception ex)
                {
                    // The message uses the object's ToString, which for most types is just its
                    // type name.
                    throw new ArgumentException(String.Format("Error serializing object: {0}.", type), ex);
                }
            }
            else
            {
                throw new ArgumentException("MakeSerialized failed: Argument is null or empty");
            }

            return serialized;
        }

        /// <summary>
        /// Internal serializer
        /// </summary>
        /// <param name="serialize"></param>
        /// <returns></returns>
        private string Serialize(T serialize)
        {
            string serializedString;
            // The writer reports UTF-8, so the declaration names the Encoding set below.
            using (var stringWriter = new Utf8StringWriter())
            {
                var settings = new XmlWriterSettings
                {
                    Encoding = Encoding.UTF8,
                    Indent = true,
                    
                };
                using (var writer = XmlWriter.Create(stringWriter, settings))
                {
                    serializer.Serialize(writer, serialize);
                }

                serializedString = stringWriter.ToString();
            }
            return serializedString;
        }

        /// <summary>
        /// A StringWriter whose encoding is UTF-8, not the UTF-16 of the string it builds.
        /// </summary>
        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
