/*
 * Exposes the COM interface as Api and mirrors its calls with plain return types instead of out
 * parameters. The getters and Logon return strings, FileRecord returns nothing,
 * SetAppointmentStatus returns an int code and InitializeWithId returns a response object. Every
 * call except InitializeWithId and Logon takes a sessionId.
 */
namespace PmsAdapters.EmisWeb;

public interface IEmisWebConnector
{
    EM_PACC.IPatientAccessEMISWebV4_1 Api { get; }
    void FileRecord(string sessionId, string accessPassword, string patientId, string xml, string attachmentPath);
    string GetAppointmentSessions(string sessionId, int appsite, string slotType, string startDate, string endDate);
    string GetArrived(string sessionId, int within, int before, int appsite);
    string GetBookedPatients(string sessionId, int within, int before);
    string GetMedicalRecord(string sessionId, int patientId);
    string GetOrganisation(string sessionId);
    string GetSlotsForSessionV2(string sessionId, int appointmentSessionId);
    EmisWebInitialisationResponse InitializeWithId(int applicationType, string ipAddress, string uci, string volumeGroup, string databaseName, string supplierId);
    string Logon(string loginId, string username, string password);
    int SetAppointmentStatus(string sessionId, int appointmentId, int status);
}
