/*
 * Unit tests on in-process classes. They cover ConnectResponseInterpreter's sorting of cloud
 * replies, PmsRequestHandler's mapping from request type to worker call and reply (including
 * failures and blocking), ErrorEmitter and ErrorHandler keeping one error per code and service,
 * and CallReplacementService's call-line substitution. FakeWorker records each call as a string
 * and can be set to throw; RecordingEmitter keeps the errors the handler emits.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using PmsAdapters.Enums;
using PmsAdapters.Exceptions;
using QuabeVel;
using QuabeVel.Calling;
using QuabeVel.Contracts;
using QuabeVel.Enums;
using QuabeVel.Errors;
using QuabeVel.Models;

namespace Backend.Tests.Service;

public class RuleTests
{
    /// <summary>
    /// The RequestId starts with the send time as 8 hex digits of Unix seconds, then "abcdef". For
    /// a send time one hour after the epoch, 3600 is e10, which gives "00000e10abcdef".
    /// </summary>
    private static ConnectRequestParentalNagging DataRequest(string type, DateTime sent) => new()
    {
        ParentalNagging = new() { RequestType = "yourMomWantsHelpWithTheVCR", RequestId = ((int)(sent - DateTime.UnixEpoch).TotalSeconds).ToString("x8") + "abcdef" },
        Request = new() { Requests = [new() { Type = type }] }
    };

    [Fact]
    public void InterpreterRefusesOldFetchesOnlyAndSpotsAnUnauthenticatedAnswer()
    {
        var interpreter = new ConnectResponseInterpreter(NullLogger<ConnectResponseInterpreter>.Instance);
        var old = DateTime.UtcNow.AddMinutes(-100);

        // A reply whose Message is "Not authenticated" is NotAuthorised.
        Assert.Equal(EConnectResponseResult.NotAuthorised, interpreter.GetConnectResponseStatus(new() { Message = "Not authenticated" }));
        // Age refuses fetches only: a getpatients request 100 minutes old is RequestTooOld, an
        // arrival of the same age is ResponseOkay, and a getpatients request 80 minutes old still
        // passes.
        Assert.Equal(EConnectResponseResult.RequestTooOld, interpreter.GetConnectResponseStatus(DataRequest("getpatients", old)));
        Assert.Equal(EConnectResponseResult.ResponseOkay, interpreter.GetConnectResponseStatus(DataRequest("arrival", old)));
        Assert.Equal(EConnectResponseResult.ResponseOkay, interpreter.GetConnectResponseStatus(DataRequest("getpatients", DateTime.UtcNow.AddMinutes(-80))));
        // An id with no readable hex time prefix gives Unknown.
        Assert.Equal(EConnectResponseResult.Unknown, interpreter.GetConnectResponseStatus(new() { ParentalNagging = new() { RequestType = "yourMomWantsHelpWithTheVCR", RequestId = "zz" } }));
    }

    /// <summary>
    /// Serializes a reply so tests can search its JSON for keys and values; a null reply becomes
    /// the text "null".
    /// </summary>
    private static string Reply(ConnectRequestOffspringIndulgence? response) => JsonSerializer.Serialize(response);

    [Fact]
    public void EachRequestTypeIsAnsweredThroughItsWorkerCall()
    {
        var worker = new FakeWorker();
        var handler = new PmsRequestHandler(NullLogger.Instance, new RecordingEmitter());
        // Each row gives a request type, the single call FakeWorker should record for it, and a
        // JSON key the reply must contain. Fetches answer under their own data key and updates
        // under IntegrationResponses, while professions has no call because it is not supported.
        var cases = new (string Type, string Call, string Key)[]
        {
            ("locations", "locations 7", "locations"),
            ("getpatients", "patients 7", "patientDemographics"),
            ("doctors", "clinicians 7", "clinicians"),
            ("allappointments", "appointments", "appointmentSlots"),
            ("appointmenttypes", "types", "appointmentTypes"),
            ("arrival", "arrive 1:NHS 9", "IntegrationResponses"),
            ("demographics", "demographics 1:NHS", "IntegrationResponses"),
            ("ctquestions", "health 1:NHS", "IntegrationResponses"),
            ("snomedupdate", "snomed 1:NHS 1", "IntegrationResponses"),
            ("professions", null!, "RequestNotSupportedResponse")
        };

        foreach (var (type, call, key) in cases)
        {
            // The worker's record is cleared so each row checks only its own call.
            worker.Calls.Clear();
            // One Request carries every id any type might use, so the same shape serves every row.
            var response = handler.HandleRequest(new Request
            {
                Type = type, RequestID = "r1", Ids = ["7"], IntegrationIds = ["i1"], IntegrationPatientId = "1:NHS", IntegrationAppointmentId = "9",
                SnomedData = [new PmsAdapters.Models.SnomedData("1", "l", "d", null, null, null)]
            }, worker);

            // Every reply, supported or not, is whatsaVCRfineIllHelp and echoes the request id.
            Assert.Equal("whatsaVCRfineIllHelp", response.OffspringIndulgence!.RequestType);
            Assert.Equal("r1", response.OffspringIndulgence.RequestId);
            Assert.Contains($"\"{key}\"", Reply(response));
            // A null Call expects no worker call at all.
            Assert.Equal(call == null ? [] : [call], worker.Calls);
        }
    }

    [Fact]
    public void AFailedFetchGivesNoReplyAndAFailedUpdateStillAnswers()
    {
        var emitter = new RecordingEmitter();
        var handler = new PmsRequestHandler(NullLogger.Instance, emitter);
        // Failure makes the worker's calls throw this PmsException.
        var worker = new FakeWorker { Failure = new PmsException("down") };

        // A failed fetch returns no reply and emits exactly one PmsDataRequestFailed error.
        Assert.Null(handler.HandleRequest(new Request { Type = "doctors", RequestID = "r" }, worker));
        Assert.Equal(EErrorCodes.PmsDataRequestFailed, emitter.Emitted.Single().Code);

        // A failed update still returns a reply, with status false and a failure message.
        var demographics = handler.HandleRequest(new Request { Type = "demographics", RequestID = "r", IntegrationIds = ["i"] }, worker);
        Assert.Contains("\"status\":false", Reply(demographics));
        Assert.Contains("Failed to file back patient demographic data.", Reply(demographics));
    }

    [Fact]
    public void AFailedArrivalCarriesItsReasonAndMessage()
    {
        var emitter = new RecordingEmitter();
        var handler = new PmsRequestHandler(NullLogger.Instance, emitter);
        var request = new Request { Type = "arrival", RequestID = "r", IntegrationIds = ["i"], IntegrationAppointmentId = "9" };

        // The arrival status travels in the exception's Data["Status"]: AppointmentNotFound shows
        // as reason 5, and the exception message shows as details.
        var notFound = new FakeWorker { Failure = new PmsException("Slot is not booked") { Data = { ["Status"] = EArrivalResult.AppointmentNotFound } } };
        var reply = Reply(handler.HandleRequest(request, notFound));
        Assert.Contains("\"reason\":5", reply);
        Assert.Contains("\"details\":\"Slot is not booked\"", reply);

        // Without a Status entry the reason is Failure. With provider EmisWeb and the message
        // "Technical Error", the last emitted message mentions a virtual appointment slot.
        var technical = new FakeWorker { Provider = "EmisWeb", Failure = new PmsException("Technical Error") };
        Assert.Contains($"\"reason\":{(int)EArrivalResult.Failure}", Reply(handler.HandleRequest(request, technical)));
        Assert.Contains("virtual appointment slot", emitter.Emitted.Last().Message);
        // The emitter is shared by both arrivals, and its first entry is the generic arrival
        // failure message.
        Assert.Equal("Failed to arrive patient for appointment.", emitter.Emitted.First().Message);
    }

    [Fact]
    public void BlockedRequestsNeverReachTheWorker()
    {
        var worker = new FakeWorker();
        var handler = new PmsRequestHandler(NullLogger.Instance, new RecordingEmitter());

        // Blocking answers without the worker: a fetch gets no reply, an arrival gets "Operation
        // blocked" with reason Failure, and any other type gets the not-supported reply.
        Assert.Null(handler.BlockRequest(new Request { Type = "getpatients", RequestID = "r" }, worker));
        var arrival = Reply(handler.BlockRequest(new Request { Type = "arrival", RequestID = "r", IntegrationIds = ["i"] }, worker));
        Assert.Contains("Operation blocked", arrival);
        Assert.Contains($"\"reason\":{(int)EArrivalResult.Failure}", arrival);
        Assert.Contains("RequestNotSupportedResponse", Reply(handler.BlockRequest(new Request { Type = "other", RequestID = "r" }, worker)));
        Assert.Empty(worker.Calls);
    }

    [Fact]
    public void ErrorsAreKeptOncePerCodeAndServiceResolvedAndExpired()
    {
        var registry = SettingsInMemory.Registry();
        // The session's PMS settings id "pms-1" becomes the AppointmentSystemID of this service's
        // own errors.
        var emitter = new ErrorEmitter(registry, new FakeSession { PmsSettings = new PmsAdapters.SystmOne.SystmOneSettings("pms-1", "SystmOne", false, false, null, null, null, null, null, null, 0, null, null) });
        var handler = new ErrorHandler(emitter);

        // Two emits with the same code keep one entry, holding the later summary.
        emitter.Emit(new Exception("first"), EErrorCodes.PmsConnectionFailed);
        emitter.Emit(new Exception("second"), EErrorCodes.PmsConnectionFailed);
        // The JsonParseFailed error, emitted with -1, is not among the two errors listed below.
        emitter.Emit(new Exception("other"), EErrorCodes.JsonParseFailed, -1);
        // An error from another service with the same code is kept separately, under that
        // service's ID.
        emitter.Emit(new MivabexServicesError(Guid.NewGuid(), Guid.NewGuid(), "peer", null, EErrorCodes.PmsConnectionFailed, DateTime.UtcNow.AddMinutes(5)));
        // Resolve marks only this service's error for the code, and the peer's error stays
        // unresolved.
        emitter.Resolve(EErrorCodes.PmsConnectionFailed);

        var errors = handler.ErrorList;
        Assert.Equal(2, errors.Length);
        var own = errors.Single(error => error.ServiceID == registry.CurrentServiceID);
        Assert.Equal("second", own.Summary);
        Assert.Equal("pms-1", own.AppointmentSystemID);
        Assert.True(own.Resolved);
        Assert.False(errors.Single(error => error.ServiceID != registry.CurrentServiceID).Resolved);
    }

    [Fact]
    public void CallLinesAreReplacedByReferenceWithTheirRoom()
    {
        var service = new CallReplacementService();
        // Lookup is by exact Reference. "DR SMITH" gives the replacement and room joined by " - ",
        // while "dr smith" matches nothing and comes back unchanged.
        service.SetClinicianReplacements([new IClinicianReplacement { ID = "1", Reference = "DR SMITH", Replacement = "Dr Smith", Room = "3" }]);
        Assert.Equal("Dr Smith - 3", service.GetClinicianReplacementCallLine("DR SMITH"));
        Assert.Equal("dr smith", service.GetClinicianReplacementCallLine("dr smith"));

        // Update replaces the entry with the same ID; with no Room, the call line is just the
        // replacement.
        service.Update(new IClinicianReplacement { ID = "1", Reference = "DR SMITH", Replacement = "Doctor Smith" });
        Assert.Equal("Doctor Smith", service.GetClinicianReplacementCallLine("DR SMITH"));
    }
}
