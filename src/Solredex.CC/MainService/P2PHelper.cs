/*
 * Turns an object graph into bytes and back again with BinaryFormatter. Every type in the graph
 * must be marked Serializable. RetrieveObject returns object, which callers cast to the type they
 * stored.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Solredex.CC.MainService
{
    /// <summary> 对象的二进制序列化（运行的程序须设置 EnableUnsafeBinaryFormatterSerialization）
    /// 
    /// </summary>
    public static class P2PHelper
    {
#pragma warning disable SYSLIB0011
        public static byte[] GetBinaryFormatData(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                // ToArray copies only the bytes written, not the stream's spare capacity.
                return stream.ToArray();
            }
        }

        public static object RetrieveObject(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
#pragma warning restore SYSLIB0011
    }
}
