/*
 * Holds the types that carry data in and out of the SystmOne adapter. Two classes map
 * ClientIntegrationResponse XML through XmlSerializer attributes, each binding only the elements
 * it names. SystmOneSettings adds the connection details to the base settings, with JSON names set
 * per property, and overrides IsEqual to compare them.
 */
namespace PmsAdapters.SystmOne
{
    using PmsAdapters.Contracts;
    using PmsAdapters.Models;
    using System.Text.Json.Serialization;
    using System.Xml;
    using System.Xml.Serialization;

    [XmlRoot(ElementName = "ClientIntegrationResponse")]
    public class SystmOneDataRequestBase
    {
        [XmlElement("DeviceID")]
        public string DeviceID { get; set; }

        [XmlElement("RequestUID")]
        public string RequestUid { get; set; }

        [XmlElement("Function")]
        public string Function { get; set; }

        /// <summary>
        /// XmlSerializer reads the element text as a decimal, so "1.0" becomes 1.0. Non-numeric
        /// text makes deserialization fail.
        /// </summary>
        [XmlElement("FunctionVersion")]
        public decimal FunctionVersion { get; set; }

        [XmlElement("ResponseUID")]
        public string ResponseUid { get; set; }
    }

    /// <summary>
    /// Binds the same root element as SystmOneDataRequestBase but reads only DeviceID, and the
    /// deserializer skips the other elements.
    /// </summary>
    [XmlRoot(ElementName = "ClientIntegrationResponse")]
    public class SystmOneDeviceIdResponse
    {
        [XmlElement("DeviceID")]
        public string DeviceId { get; set; }
    }

    public class SystmOneSettings : PmsSettings
    {
        [JsonPropertyName("cid")]
        public string Cid { get; set; }

        /// <summary>
        /// The JSON key "tdId" is set here, so renaming the property does not change the serialized
        /// form, but editing the attribute does.
        /// </summary>
        [JsonPropertyName("tdId")]
        public string Tsid { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("apikey")]
        public string ApiKey { get; set; }

        [JsonPropertyName("deviceid")]
        public string DeviceID { get; set; }

        [JsonPropertyName("hostName")]
        public string HostName { get; set; }

        [JsonPropertyName("port")]
        public int Port { get; set; }

        [JsonPropertyName("username")]
        public string Username { get; set; }

        [JsonPropertyName("password")]
        public string Password { get; set; }

        /// <summary>
        /// The first four arguments go to the base constructor, and the rest are stored as given.
        /// </summary>
        public SystmOneSettings(string id, string pmsProvider, bool fileBackAsComment, bool filterOutVirtualAppointments, string cid, string tsId, string type, string apiKey, string deviceId,
            string hostName, int port, string username, string password) :
            base(id, pmsProvider, fileBackAsComment, filterOutVirtualAppointments)
        {
            Cid = cid;
            Tsid = tsId;
            Type = type;
            ApiKey = apiKey;
            DeviceID = deviceId;
            HostName = hostName;
            Port = port;
            Username = username;
            Password = password;
        }

        /// <summary>
        /// Returns false for null. Any other value is cast directly, so an object of another
        /// settings type throws InvalidCastException. Only the seven fields declared here are
        /// compared, with ordinal string equality, and the method returns at the first difference.
        /// Username, Password and the base properties do not affect the result.
        /// </summary>
        public override bool IsEqual(IPmsSettings other)
        {
            if (other == null)
            {
                return false;
            }

            var otherSystmOneSettings = (SystmOneSettings)other;

            if (Cid != otherSystmOneSettings.Cid)
            {
                return false;
            }

            if (Tsid != otherSystmOneSettings.Tsid)
            {
                return false;
            }

            if (Type != otherSystmOneSettings.Type)
            {
                return false;
            }

            if (ApiKey != otherSystmOneSettings.ApiKey)
            {
                return false;
            }

            if (DeviceID != otherSystmOneSettings.DeviceID)
            {
                return false;
            }

            if (HostName != otherSystmOneSettings.HostName)
            {
                return false;
            }

            if (Port != otherSystmOneSettings.Port)
            {
                return false;
            }

            return true;
        }
    }
}
