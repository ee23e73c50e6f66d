/*
 * Wraps the EMIS COM API so that each call returns its data or throws. Every method passes its
 * arguments through and takes the API's out values. Most then hand the outcome to Check, which
 * throws PmsException unless the code matches one of the outcomes listed as success. Describe
 * builds the message from the outcome's display name and the API's error text. Logon,
 * SetAppointmentStatus and InitializeWithId handle their outcomes themselves.
 */
using EM_PACC;
using PmsAdapters.Enums;
using PmsAdapters.Exceptions;
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

/// <summary>
/// Passes each call to the EMIS API object and returns its data; an outcome that is not a success
/// becomes a PmsException carrying the outcome's label.
/// </summary>
public sealed class EmisWebConnector : IEmisWebConnector
{
    public IPatientAccessEMISWebV4_1 Api { get; }

    public EmisWebConnector(IPatientAccessEMISWebV4_1 api)
    {
        Api = api;
    }

    public void FileRecord(string sessionId, string accessPassword, string patientId, string xml, string attachmentPath)
    {
        Api.FileRecord(sessionId, accessPassword, patientId, xml, attachmentPath, out var error, out var outcome);
        Check(outcome, error, FileRecordOutcome.AccessAllowed);
    }

    public string GetAppointmentSessions(string sessionId, int appsite, string slotType, string startDate, string endDate)
    {
        Api.GetAppointmentSessions(sessionId, appsite, slotType, startDate, endDate, out var sessions, out var error, out var outcome);
        // NothingToReturn also passes, so a lack of sessions gives the caller whatever the API
        // returned instead of an exception.
        Check(outcome, error, GetAppointmentSessionsOutcome.AccessAllowed, GetAppointmentSessionsOutcome.NothingToReturn);
        // The out value is an object, and as string gives null when it holds anything but a
        // string.
        return sessions as string;
    }

    public string GetArrived(string sessionId, int within, int before, int appsite)
    {
        Api.GetArrived(sessionId, within, before, appsite, out var arrived, out var error, out var outcome);
        Check(outcome, error, GetArrivedOutcome.FoundSomeMatches, GetArrivedOutcome.NoAppointments);
        return arrived as string;
    }

    public string GetBookedPatients(string sessionId, int within, int before)
    {
        Api.GetBookedPatients(sessionId, within, before, out var booked, out var error, out var outcome);
        Check(outcome, error, GetBookedPatientsOutcome.FoundSomeMatches, GetBookedPatientsOutcome.NoPatients);
        return booked as string;
    }

    public string GetMedicalRecord(string sessionId, int patientId)
    {
        Api.GetMedicalRecord(sessionId, patientId, out var record, out var error, out var outcome);
        Check(outcome, error, GetMedicalRecordOutcome.AccessAllowed);
        return record as string;
    }

    public string GetOrganisation(string sessionId)
    {
        Api.GetOrganisation(sessionId, out var organisation, out var error, out var outcome);
        Check(outcome, error, GetOrganisationOutcome.AccessAllowed);
        return organisation as string;
    }

    public string GetSlotsForSessionV2(string sessionId, int appointmentSessionId)
    {
        Api.GetSlotsForSessionV2(sessionId, appointmentSessionId, out var slots, out var error, out var outcome);
        Check(outcome, error, GetSlotsForSessionOutcome.Successful, GetSlotsForSessionOutcome.NoSlots);
        return slots as string;
    }

    public EmisWebInitialisationResponse InitializeWithId(int applicationType, string ipAddress, string uci, string volumeGroup, string databaseName, string supplierId)
    {
        // The three discarded outputs are ignored and the outcome is not checked here; the caller
        // gets it as an int in the response, along with the error text.
        Api.InitializeWithID(applicationType, ipAddress, uci, volumeGroup, databaseName, supplierId,
            out _, out _, out _, out var loginId, out var error, out var outcome, out var sessionId);
        return new EmisWebInitialisationResponse
        {
            LoginId = loginId as string,
            SessionId = sessionId as string,
            Outcome = Convert.ToInt32(outcome),
            Error = error as string
        };
    }

    /// <summary>
    /// Gives the session ID; a logon that does not succeed throws PmsAuthenticationException.
    /// </summary>
    public string Logon(string loginId, string username, string password)
    {
        Api.Logon(loginId, username, password, out var sessionId, out var error, out var outcome);
        var code = Convert.ToInt32(outcome);
        // Any code other than SuccessfulInitialise fails the logon, so a session ID is returned
        // only on that code.
        if (code != (int)LogonOutcome.SuccessfulInitialise)
        {
            throw new PmsAuthenticationException(Describe<LogonOutcome>(code, error));
        }
        return sessionId as string;
    }

    /// <summary>
    /// A failure carries its EArrivalResult in Data["Status"]; a technical error's message is
    /// "Technical Error".
    /// </summary>
    public int SetAppointmentStatus(string sessionId, int appointmentId, int status)
    {
        Api.SetAppointmentStatus(sessionId, appointmentId, status, out var error, out var outcome);
        var code = Convert.ToInt32(outcome);
        if (code == (int)SetAppointmentStatusOutcome.Success)
        {
            return code;
        }

        // Maps the API's failure to the caller's arrival result; for example, StatusAlreadySet
        // becomes AppointmentAlreadyArrived, and a code outside the five listed becomes Unknown.
        var reason = (SetAppointmentStatusOutcome)code switch
        {
            SetAppointmentStatusOutcome.TechnicalError => EArrivalResult.PmsInternalError,
            SetAppointmentStatusOutcome.AccessDenied => EArrivalResult.PermissionDenied,
            SetAppointmentStatusOutcome.StatusAlreadySet => EArrivalResult.AppointmentAlreadyArrived,
            SetAppointmentStatusOutcome.IncompatibleWithCurrentStatus => EArrivalResult.AppointmentStatusIncompatible,
            SetAppointmentStatusOutcome.SlotIsNotBooked => EArrivalResult.AppointmentNotFound,
            _ => EArrivalResult.Unknown
        };
        // A technical error replaces the API's text with a fixed message, while every other
        // failure uses the outcome label and error text.
        var message = code == (int)SetAppointmentStatusOutcome.TechnicalError
            ? "Technical Error"
            : Describe<SetAppointmentStatusOutcome>(code, error);
        // The collection initializer adds to the exception's existing Data dictionary, so callers
        // read the reason from Data["Status"].
        throw new PmsException(message) { Data = { { "Status", reason } } };
    }

    private static void Check<TOutcome>(object outcome, object error, params TOutcome[] successes) where TOutcome : struct, Enum
    {
        // Outcomes arrive boxed, so both sides become ints before comparing; for GetArrived,
        // FoundSomeMatches and NoAppointments pass and any other code throws.
        var code = Convert.ToInt32(outcome);
        if (!successes.Any(success => Convert.ToInt32(success) == code))
        {
            throw new PmsException(Describe<TOutcome>(code, error));
        }
    }

    /// <summary>
    /// The outcome's label, followed by the API's error text when it gave one.
    /// </summary>
    private static string Describe<TOutcome>(int code, object error) where TOutcome : struct, Enum
    {
        // A defined code's label is its DisplayName or member name; an undefined code, say 99,
        // becomes "Outcome 99", and with error text "busy" the message is "Outcome 99: busy".
        var label = Enum.IsDefined(typeof(TOutcome), code)
            ? ((Enum)Enum.ToObject(typeof(TOutcome), code)).GetDisplayValue()
            : $"Outcome {code}";
        return string.IsNullOrEmpty(error as string) ? label : $"{label}: {error}";
    }
}
