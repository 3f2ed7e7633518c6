using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Sense.Algorithm.Comm
{
    /// <summary>
    /// Reads and writes settings files as plain XmlSerializer XML in UTF-8 (appconfig.xml,
    /// product.xml). A file that is missing or does not parse throws.
    /// </summary>
    public static class APSerializer
    {
        public static T XmlDeserialize<T>(string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        public static void XmlSerialize<T>(T obj, string path)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamWriter writer = new StreamWriter(path, false, new UTF8Encoding(false)))
            {
                serializer.Serialize(writer, obj);
            }
        }
    }
}
