/*
 * Converts objects to and from byte arrays with BinaryFormatter. Serialized types must be marked
 * serializable, and the reading side must be able to load the same types.
 */
using Newtonsoft.Json;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace POPsAPI.Serializers
{
    class BinarySerializerHelper
    {

        internal static T DeserializeFromByte<T>(byte[] byteObject)
        {
            using (var stream = new MemoryStream(byteObject))
            {
                var formatter = new BinaryFormatter();
                stream.Seek(0, SeekOrigin.Begin);
                // The cast throws InvalidCastException if the stored object is not a T.
                return (T)formatter.Deserialize(stream);
            }
        }

        internal static byte[] SerializeToByte(object obj)
        {
            using (var ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, obj);
                ms.Flush();
                ms.Position = 0;
                return ms.ToArray();
            }
        }
    }
}
