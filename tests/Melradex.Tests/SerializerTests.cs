/*
 * Checks the generic XML serializer with the serializable dictionary, key-value pair and list
 * types. Each is written to a string and read back both from that string and from a UTF-8 stream.
 * Values come back as strings, with null read as an empty string. Further tests check that an
 * empty dictionary inside a list is read past, and that null or empty input is refused with
 * ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Melradex.Core.Common.Serialize;
using Xunit;

namespace Melradex.Tests
{
    public class SerializerTests
    {
        [Fact]
        public void DictionaryPairAndListComeBackFromStringsAndStreams()
        {
            var dictionary = RoundTrip(new SerializableDictionary { { "a", 1 }, { "b", "two" }, { "c", null } });
            var pair = RoundTrip(new SerializableKeyValuePair("k", 5));
            var list = RoundTrip(new SerializableListKeyValuePair(new List<SerializableKeyValuePair> { new SerializableKeyValuePair("x", 1), new SerializableKeyValuePair("y", "z") }));

            Assert.Equal(new object[] { "1", "two", "" }, new[] { dictionary["a"], dictionary["b"], dictionary["c"] });
            Assert.Equal(new object[] { "k", "5" }, new[] { pair.Key, pair.Value });
            Assert.Equal(new[] { "x=1", "y=z" }, list.Select(p => p.Key + "=" + p.Value));
        }

        [Fact]
        public void AnEmptyDictionaryIsReadPastInsideAList()
        {
            var serializer = new Serializer<List<SerializableDictionary>>();
            string xml = serializer.MakeSerialized(new List<SerializableDictionary> { new SerializableDictionary(), new SerializableDictionary { { "b", 2 } } });
            // A reader left on the empty element would read it again and again.
            var read = Task.Run(() => serializer.MakeDeserialized(xml));

            // The read runs on a task with a 10-second limit, so a reader stuck in a loop fails
            // the test instead of hanging it.
            Assert.True(read.Wait(10000));
            // Counts of 0 and 1 show the empty dictionary stayed empty and the next one kept its
            // single entry.
            Assert.Equal(new[] { 0, 1 }, read.Result.Select(dictionary => dictionary.Count));
        }

        [Fact]
        public void NullOrEmptyInputIsRefused()
        {
            var serializer = new Serializer<SerializableDictionary>();

            Assert.Throws<ArgumentException>(() => serializer.MakeDeserialized((string)null));
            Assert.Throws<ArgumentException>(() => serializer.MakeDeserialized(""));
            Assert.Throws<ArgumentException>(() => serializer.MakeDeserialized((Stream)null));
            // Serializing null is refused as well.
            Assert.Throws<ArgumentException>(() => serializer.MakeSerialized(null));
        }

        /// <summary>
        /// Serializes value, reads it back from the string and from a stream, and gives the first.
        /// </summary>
        private static T RoundTrip<T>(T value) where T : class
        {
            var serializer = new Serializer<T>();
            string xml = serializer.MakeSerialized(value);

            T fromString = serializer.MakeDeserialized(xml);
            T fromStream = serializer.MakeDeserialized(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            // The declaration names UTF-8, so a reader of the UTF-8 bytes takes them.
            new XmlDocument().Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

            // Both reads must serialize to identical XML, which shows that reading from a string
            // and from a stream agree.
            Assert.Equal(serializer.MakeSerialized(fromString), serializer.MakeSerialized(fromStream));
            return fromString;
        }
    }
}
