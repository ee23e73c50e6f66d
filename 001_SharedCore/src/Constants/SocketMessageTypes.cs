/*
 * Holds the string tags that name each kind of message sent over the socket connection, so senders
 * and receivers share one set of values instead of repeating literals.
 */
namespace Shared.Core.Constants;

public static class SocketMessageTypes
{
    public const string REQUEST_REGISTRATION = "RequestRegistration";

    public const string SERVICE_REGISTRATION = "ServiceRegistration";

    public const string PMS_REQUEST = "PmsRequest";

    public const string PMS_RESPONSE = "PmsResponse";

    public const string REPORT_ERROR = "ReportError";

    public const string REPORT_ERROR_RESOLVED = "ReportErrorResolved";

    public const string SET_QUABEVEL_SETTINGS = "SetQuabeVelSettings";

    public const string GET_QUABEVEL_SETTINGS = "GetQuabeVelSettings";

    public const string GET_SERVICES_STATUSES = "GetServicesStatuses";

    public const string RESTART_SERVICE = "RestartService";

    public const string RESTART_COMPUTER = "RestartComputer";

    public const string UPDATE_APPLICATIONS = "UpdateApplications";

    public const string ROLLBACK_APPLICATIONS = "RollbackApplications";

    public const string GET_CONNECTED_SERVICES = "GetConnectedServices";

    /// <summary>
    /// Ping has separate request and response tags, as the PMS exchange does, so each direction
    /// carries its own type.
    /// </summary>
    public const string PING_REQUEST = "PingRequest";

    public const string PING_RESPONSE = "PingResponse";

    public const string GET_SYSTM_ONE_SETTINGS = "GetSystmOneSettings";
}
