using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using Newtonsoft.Json;

namespace ObdaDor.Utils
{
    public static class Serialize
    {
        public static string DataContractSerializer<T>(T obj)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                // The writer is disposed before sb is read so all the XML is flushed. Written to a
                // string, the declaration says utf-16.
                serializer.WriteObject(writer, obj);
            }
            return sb.ToString();
        }

        public static T DataContractDeSerializer<T>(string xml)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                return (T)serializer.ReadObject(reader);
            }
        }

        public static T DeserializeObject<T>(string json)
        {
            // Uses JsonConvert's default settings.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }
}
