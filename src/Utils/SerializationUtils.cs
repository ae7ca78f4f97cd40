/*
 * Converts objects to and from XML text or streams with XmlSerializer, creating a serializer for
 * the static type T on each call. The nullable variants return early: a null object gives a null
 * string, and a null or empty string gives null instead of being parsed.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace SoltaRel.Utils
{
    internal class SerializationUtils
    {
        public static string NullableObjectToString<T>(T obj)
        {
            if (obj == null)
            {
                return null;
            }
            return ObjectToString(obj);
        }

        public static string ObjectToString<T>(T obj)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            var writer = new StringBuilder();
            using (TextWriter textWriter = new StringWriter(writer))
            {
                xmlSerializer.Serialize(textWriter, obj);
            }
            return writer.ToString();
        }

        /// <summary>
        /// Returns object rather than T, so callers cast the result themselves.
        /// </summary>
        public static object StringToNullableObject<T>(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }
            return StringToObject<T>(input);
        }

        public static T StringToObject<T>(string input)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            T returnValue;
            using (TextReader textReader = new StringReader(input))
            {
                var obj = xmlSerializer.Deserialize(textReader);
                returnValue = (T)obj;
            }
            return returnValue;
        }

        /// <summary>
        /// The stream is neither rewound nor disposed here; its position and lifetime stay with the
        /// caller.
        /// </summary>
        public static void WriteToStream<T>(Stream stream, T obj)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            xmlSerializer.Serialize(stream, obj);
        }

        public static T ReadFromStream<T>(Stream stream)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));
            return (T)xmlSerializer.Deserialize(stream);
        }
    }
}
