/*
 * Describes per-provider settings, which can be compared with another settings object through
 * IsEqual.
 */
namespace PmsAdapters.Contracts;

public interface IPmsSettings
{
    string ID { get; init; }
    string PmsProvider { get; init; }
    bool FilterOutVirtualAppointments { get; init; }
    bool FileBackAsComment { get; init; }

    bool IsEqual(IPmsSettings other);
}
