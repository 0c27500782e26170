/*
 * Copies an object graph by serializing it with BinaryFormatter into memory and reading it back,
 * so every type in the graph must be marked serializable.
 */
namespace Torratra.Common
{
    using System.IO;
    using System.Runtime.Serialization.Formatters.Binary;

    public static class DeepClone
    {
        public static T CloneObject<T>(this T obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, obj);
                ms.Position = 0;
                return (T)bf.Deserialize(ms);
            }
        }
    }
}
