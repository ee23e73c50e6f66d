/*
 * Test doubles for the service. RecordingEmitter keeps emitted codes with their messages, and
 * resolved codes, in lists. FakeWorker logs each call as text and then throws the test's Failure,
 * if one is set. SettingsInMemory reports success for every file operation and keeps one settings
 * text that reads return and writes replace. Registry builds a LanvaRia over that text, so nothing
 * touches the disk. FakeSession holds session fields and never reports a settings change.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using PmsAdapters.Contracts;
using PmsAdapters.Models;
using QuabeVel;
using QuabeVel.Contracts;
using QuabeVel.Enums;
using QuabeVel.Errors;
using QuabeVel.Models;
using Shared.Core.Contracts;

namespace Backend.Tests.Service;

/// <summary>
/// Records what is emitted and resolved.
/// </summary>
public sealed class RecordingEmitter : IErrorEmitter
{
    /// <summary>
    /// Each entry pairs the code with the exception's message, or with the error's Summary, in
    /// emission order.
    /// </summary>
    public List<(EErrorCodes Code, string Message)> Emitted { get; } = new();
    public List<EErrorCodes> Resolved { get; } = new();

#pragma warning disable CS0067
    public event EventHandler<MivabexServicesError> ErrorEmitted;
    event EventHandler<ResolvedError> IErrorEmitter.Resolved { add { } remove { } }
#pragma warning restore CS0067

    public void Emit(Exception ex, EErrorCodes code) => Emitted.Add((code, ex.Message));
    /// <summary>
    /// Every overload with an expiry or meta drops those arguments and records only the code and
    /// message.
    /// </summary>
    public void Emit(Exception ex, EErrorCodes code, DateTime expiry) => Emit(ex, code);
    public void Emit(Exception ex, EErrorCodes code, int expiryHours) => Emit(ex, code);
    public void Emit(MivabexServicesError error) => Emitted.Add((error.Code, error.Summary));
    public void Emit(Exception ex, EErrorCodes code, string meta) => Emit(ex, code);
    public void Emit(Exception ex, EErrorCodes code, int expiryMinutes, string meta) => Emit(ex, code);
    public void Emit(Exception ex, EErrorCodes code, DateTime expiry, string meta) => Emit(ex, code);
    public void Resolve(EErrorCodes code) => Resolved.Add(code);
    /// <summary>
    /// Array overloads add every code in order, keeping duplicates.
    /// </summary>
    public void Resolve(EErrorCodes[] codes) => Resolved.AddRange(codes);
    public void Resolve(ResolvedError error) => Resolved.Add(error.Code);
    public void Resolve(ResolvedError[] errors) => Resolved.AddRange(errors.Select(error => error.Code));
}

/// <summary>
/// A practice system worker whose answers, or failures, the test sets.
/// </summary>
public sealed class FakeWorker : IPmsWorker
{
    /// <summary>
    /// When set, every worker method throws this after its call has been recorded.
    /// </summary>
    public Exception? Failure { get; set; }
    public List<string> Calls { get; } = new();
    public string Provider { get; set; } = "SystmOne";

    /// <summary>
    /// The call text is recorded before the failure check, so tests can see attempted calls even
    /// when they fail; void members pass 0 and discard it.
    /// </summary>
    private T Answer<T>(string call, T value)
    {
        Calls.Add(call);
        if (Failure != null) throw Failure;
        return value;
    }

    public void ArrivePatients(string patientId, string appointmentId) => Answer($"arrive {patientId} {appointmentId}", 0);
    public void SendDemographicUpdate(string patientId, DemographicsUpdate update) => Answer($"demographics {patientId}", 0);
    public void SendHealthUpdate(string patientId, HealthUpdate update) => Answer($"health {patientId}", 0);
    /// <summary>
    /// Only the number of SNOMED items is recorded, not their contents.
    /// </summary>
    public void SendHealthUpdateV2(string patientId, SnomedData[] update) => Answer($"snomed {patientId} {update.Length}", 0);
    public AppointmentType[] GetAppointmentTypes() => Answer("types", new[] { new AppointmentType { IntegrationAppointmentTypeId = "t" } });
    /// <summary>
    /// Ids are joined with commas, so an empty array records "clinicians " with a trailing space.
    /// </summary>
    public Clinician[] GetClinicians(string[] ids) => Answer("clinicians " + string.Join(",", ids), new[] { new Clinician { IntegrationDoctorId = "d" } });
    public Location[] GetLocations(string[] ids) => Answer("locations " + string.Join(",", ids), new[] { new Location { IntegrationLocationId = "l" } });
    public PatientDemographics[] GetPatients(string[] ids) => Answer("patients " + string.Join(",", ids), new[] { new PatientDemographics { IntegrationPatientId = "p" } });
    public AppointmentSlot[] GetAllAppointments() => Answer("appointments", new[] { new AppointmentSlot { IntegrationAppointmentId = "a" } });
}

/// <summary>
/// A file worker over one settings text in memory, so the service registry reads no disk.
/// </summary>
public sealed class SettingsInMemory(string settingsJson) : IFileWorker
{
    /// <summary>
    /// Starts as the constructor's text; GetFileContents returns it for any path and WriteToFile
    /// replaces it for any path, so a saved settings text is what the next read returns.
    /// </summary>
    public string Written { get; private set; } = settingsJson;
    /// <summary>
    /// The other operations report success without doing anything, and directory listings are
    /// empty.
    /// </summary>
    public bool FileExists(string path) => true;
    public bool AppendToFile(string filePath, string fileContent) => true;
    public bool DeleteDirectory(string path) => true;
    public bool DeleteFile(string path) => true;
    public bool DeleteFilesBeforeDate(string path, DateTime date) => true;
    public bool DirectoryExists(string path) => true;
    public bool CreateDirectory(string path) => true;
    public bool ExtractFromZip(string archivePath, string destinationPath) => true;
    public bool ExtractFromZip(string archivePath) => true;
    public string GetFileContents(string path) => Written;
    public string[] ListDirectoryFiles(string path) => [];
    public string[] ListNestedDirectories(string path) => [];
    public bool MoveDirectory(string directoryName, string containingDirectory, string moveToDirectory) => true;
    public bool WriteToFile(string filePath, string fileContent) { Written = fileContent; return true; }

    public static LanvaRia Registry(string settingsJson = "{}") =>
        new(new SettingsManager(new SettingsInMemory(settingsJson)),
            new Utils(NullLogger<Utils>.Instance, new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?> { ["ProbeAddress"] = "127.0.0.1" }).Build()));
}

/// <summary>
/// PmsSettings stays null until a test sets it, and CheckAndUpdateSettings returns false for any
/// settings.
/// </summary>
public sealed class FakeSession : ISessionManager
{
    public string Provider { get; init; } = "SystmOne";
    public IPmsSettings PmsSettings { get; set; }
    public string? SessionId { get; set; }
    public dynamic? Connection { get; set; }
    public bool CheckAndUpdateSettings(IPmsSettings settings) => false;
}
