/*
 * Numeric error codes with display names, grouped into numbered bands so each area has its own
 * range: general codes near zero, settings and parsing in the 20s and 30s, devices and listeners
 * from 40 to 71, Connect cloud from 100, PMS from 200 and admin at 300.
 */
using Shared.Core.Extensions;

namespace QuabeVel.Enums;

public enum EErrorCodes
{
    /// <summary>
    /// Zero is the enum default, so an unset code reads as Unknown.
    /// </summary>
    [DisplayName("Unknown")]
    Unknown = 0,

    [DisplayName("Could not locate Mivabex service")]
    MivabexServiceSelectionFailed = 1,

    [DisplayName("Could not locate PMS worker")]
    PmsWorkerSelectionFailed = 2,

    #region Settings errors

    [DisplayName("Could not locate application settings")]
    ApplicationSettingsMissing = 20,

    [DisplayName("Settings file invalid")]
    InvalidSettingsFile = 21,

    /// <summary>
    /// Parse failures sit in the 30s beside the settings codes; UdpListener emits XmlParseFailed
    /// when an incoming call message cannot be read.
    /// </summary>
    [DisplayName("Failed to parse JSON")]
    JsonParseFailed = 30,

    [DisplayName("Failed to parse XML")]
    XmlParseFailed = 31,

    #endregion Settings errors

    #region Permission errors

    /// <summary>
    /// Each transport gets a band of ten: ComPort in the 40s, TCP in the 50s and UDP in the 60s,
    /// with the band's last slot, 59 or 69, for unknown exceptions.
    /// </summary>
    [DisplayName("Could not find ComPort")]
    ComPortNotFound = 40,
    [DisplayName("Could not access ComPort")]
    ComPortAccessDenied = 41,

    [DisplayName("Could not find TCP server")]
    TcpServerNotFound = 50,
    [DisplayName("Could not start TCP server")]
    TcpServerInitialisationFailed = 51,
    [DisplayName("Could not access TCP Port")]
    TcpServerAccessDenied = 52,
    [DisplayName("TCP server closed")]
    TcpServerClosed = 53,
    [DisplayName("Unknown TCP exception")]
    TcpServerUnknownException = 59,

    [DisplayName("Could not find UDP server")]
    UdpServerNotFound = 60,
    [DisplayName("Could not start UDP server")]
    UdpServerInitialisationFailed = 61,
    [DisplayName("Could not access UDP Port")]
    UdpServerAccessDenied = 62,
    [DisplayName("UDP server closed")]
    UdpServerClosed = 63,
    /// <summary>
    /// UdpListener emits this for any listener error not caused by cancellation, then waits before
    /// rebinding.
    /// </summary>
    [DisplayName("Unknown UDP exception")]
    UdpServerUnknownException = 69,

    [DisplayName("Failed to start calling listener")]
    CallListenerInitialisationFailed = 70,

    /// <summary>
    /// PlayerNotifier emits this for each failed device and resolves it only after a send in which
    /// no device failed.
    /// </summary>
    [DisplayName("Failed to send patient call to device")]
    PlayerCallFailed = 71,

    #endregion Permission errors

    #region Connect errors

    /// <summary>
    /// UdpListener emits this when notifying the cloud of a call faults.
    /// </summary>
    [DisplayName("Connect cloud unavailable")]
    ConnectCloudUnavailable = 100,
    [DisplayName("Unauthorised access to Connect cloud")]
    ConnectCloudUnauthorised = 101,

    [DisplayName("Connect cloud response invalid")]
    ConnectCloudInvalidResponse = 110,

    [DisplayName("Mismatch with Connect integration settings")]
    ConnectCloudIntegrationSettingsMismatch = 120,
    [DisplayName("Failed to parse Connect integration settings")]
    ConnectCloudIntegrationSettingsParseFail = 121,

    #endregion Connect errors

    #region Pms errors

    [DisplayName("Unknown PMS error")]
    PmsUnknownError = 200,
    [DisplayName("Could not connect to PMS")]
    PmsConnectionFailed = 201,
    [DisplayName("Failed to authenticate with PMS")]
    PmsAuthenticationFailed = 202,

    [DisplayName("PMS reported technical error")]
    PmsTechnicalError = 203,

    [DisplayName("Arrival request failed")]
    PmsArrivalRequestFailed = 210,

    [DisplayName("Patient fileback request failed")]
    PmsPatientFilebackRequestFailed = 211,

    [DisplayName("Data request failed")]
    PmsDataRequestFailed = 212,

    #endregion Pms

    #region Admin errors

    [DisplayName("Admin cloud unavailable")]
    AdminCloudUnavailable = 300

    #endregion Admin errors
}
