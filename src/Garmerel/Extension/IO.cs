/*
 * Round-trips objects through BinaryFormatter byte arrays. The object graph must be serializable,
 * and FromByteArray throws InvalidCastException if the stored type is not T.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Garmerel.Extension
{
    public static class IO
    {
        public static byte[] ToByteArray(object obj)
        {
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream memStream = new MemoryStream();
            bf.Serialize(memStream, obj);
            return memStream.ToArray();
        }
    
        public static T FromByteArray<T>(byte[] byteArray) {
            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            ms.Write(byteArray, 0, byteArray.Length);
            // Rewinding is needed because writing leaves the position at the end.
            ms.Position = 0;
            return (T)bf.Deserialize(ms);
        }
    }
}
