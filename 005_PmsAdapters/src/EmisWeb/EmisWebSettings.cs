/*
 * Holds the EMIS Web connection settings: the shared PmsSettings fields plus the server address,
 * database, supplier ID, UCI, volume group and user credentials, each read from and written to
 * JSON under its camelCase name.
 */
using System.Text.Json.Serialization;
using PmsAdapters.Contracts;

namespace PmsAdapters.EmisWeb;

public class EmisWebSettings : PmsSettings
{
    [JsonPropertyName("ipAddress")]
    public string IpAddress { get; set; }

    [JsonPropertyName("database")]
    public string Database { get; set; }

    [JsonPropertyName("supplierId")]
    public string SupplierId { get; set; }

    [JsonPropertyName("username")]
    public string Username { get; set; }

    [JsonPropertyName("password")]
    public string Password { get; set; }

    [JsonPropertyName("uci")]
    public string Uci { get; set; }

    [JsonPropertyName("volumeGroup")]
    public string VolumeGroup { get; set; }

    public EmisWebSettings(string id, string pmsProvider, bool fileBackAsComment, bool filterOutVirtualAppointments, string ipAddress, string database,
        string supplierId, string username, string password, string uci, string volumeGroup) :
        base(id, pmsProvider, fileBackAsComment, filterOutVirtualAppointments)
    {
        IpAddress = ipAddress;
        Database = database;
        SupplierId = supplierId;
        Username = username;
        Password = password;
        Uci = uci;
        VolumeGroup = volumeGroup;
    }

    /// <summary>
    /// As for SystmOne, the credentials are not compared.
    /// </summary>
    public override bool IsEqual(IPmsSettings other)
    {
        // Equal only to another EmisWebSettings with the same address, database, supplier ID, UCI
        // and volume group. Username and Password are skipped, and so are ID, PmsProvider and both
        // flags, so two settings with different IDs on one server count as equal.
        return other is EmisWebSettings emis
            && IpAddress == emis.IpAddress
            && Database == emis.Database
            && SupplierId == emis.SupplierId
            && Uci == emis.Uci
            && VolumeGroup == emis.VolumeGroup;
    }
}
