/*
 * Maps the DeviceID element of a ClientIntegrationResponse XML reply.
 */
using System.Xml.Serialization;

namespace PmsAdapters.Models
{
    [XmlRoot(ElementName="ClientIntegrationResponse")]
    public class GetFunctions
    {
        [XmlElement("DeviceID")]
        public string DeviceId { get; set; }
    }
}
