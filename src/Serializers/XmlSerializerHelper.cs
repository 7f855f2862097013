/*
 * Turns objects into XML strings and back with XmlSerializer; a null value becomes an empty
 * string, and blank text becomes default(T).
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace POPsAPI.Serializers
{
    public class XmlSerializerHelper
    {
        public static string Serialize<T>(T value)
        {
            // v5.5002
            if (value == null)
                return string.Empty;

            try
            {
                // Serialization uses the runtime type of value, not T, so a derived instance keeps
                // its own members; Deserialize uses T, so the XML root must match T.
                var xmlserializer = new XmlSerializer(value.GetType());

                var stringWriter = new StringWriter();
                using (var writer = XmlWriter.Create(stringWriter))
                {
                    xmlserializer.Serialize(writer, value);
                    return stringWriter.ToString();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static T Deserialize<T>(string value)
        {
            // Null, empty or whitespace text returns default(T), which is null for reference
            // types.
            if (string.IsNullOrWhiteSpace(value))
                return default(T);

            try
            {
                var serializer = new XmlSerializer(typeof(T));
                using (var reader = XmlReader.Create(new StringReader(value)))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
