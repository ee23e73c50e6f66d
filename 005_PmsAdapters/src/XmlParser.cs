/*
 * Deserializes an XML string into T with a fresh XmlSerializer, using the same steps as
 * PmsWorker.ParseXmlFromString but without needing a worker instance.
 */
namespace PmsAdapters
{
    internal static class XmlParser<T>
    {
        public static T ParseFromString(string xmlString)
        {
            var xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(T));

            T result;

            using (var reader = new StringReader(xmlString))
            {
                result = (T)xmlSerializer.Deserialize(reader)!;
            }

            return result;
        }
    }
}
