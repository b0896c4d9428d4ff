using System.IO;
using System.Xml.Serialization;

namespace WELNEVEL.SystemEx.Utils
{
    /// <summary>
    /// Object helpers that take no instance.
    /// </summary>
    public static class ObjectUtils
    {
        /// <summary>
        /// The object that XmlSerializer reads from <paramref name="xml"/>.
        /// </summary>
        public static T DeserializeXML<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
