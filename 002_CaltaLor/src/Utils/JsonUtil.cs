/*
 * Deserializes a JSON string into T with DataContractJsonSerializer, reading it as UTF-8 bytes
 * from a memory stream. A null string throws in GetBytes, and malformed JSON throws in ReadObject.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace CaltaLor.Utils
{
    public static class JsonUtil
    {
        /// <summary>
        /// 把json反序列化为数据契约对象
        /// </summary>
        public static T JsonDeserializeBySingleData<T>(string json)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
