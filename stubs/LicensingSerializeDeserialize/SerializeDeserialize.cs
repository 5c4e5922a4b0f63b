// Stand-in for the maker's serialization helper library used by 003: it writes the licence
// results and error lists as JSON with DataContractJsonSerializer.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace LicensingSerializeDeserialize
{
    public static class SerializeDeserialize
    {
        public static string Serialize<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static string SerializeErrorResult<T>(List<T> list) => Serialize(list);
    }
}
