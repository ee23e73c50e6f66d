/*
 * Base for every practice system's settings, holding the ID, provider name and two behaviour flags
 * under camelCase JSON names. These are init-only: the constructor or an object initialiser sets
 * them, and they cannot change afterwards. Each subclass decides through IsEqual which of its
 * fields make two settings the same.
 */
using System.Text.Json.Serialization;
using PmsAdapters.Contracts;

namespace PmsAdapters;

/// <summary>
/// What every practice connection's settings share.
/// </summary>
public abstract class PmsSettings : IPmsSettings
{
    [JsonPropertyName("id")]
    public string ID { get; init; }

    [JsonPropertyName("pmsProvider")]
    public string PmsProvider { get; init; }

    [JsonPropertyName("filterOutVirtualAppointments")]
    public bool FilterOutVirtualAppointments { get; init; }

    [JsonPropertyName("fileBackAsComment")]
    public bool FileBackAsComment { get; init; }

    protected PmsSettings(string id, string pmsProvider, bool fileBackAsComment, bool filterOutVirtualAppointments)
    {
        ID = id;
        PmsProvider = pmsProvider;
        FileBackAsComment = fileBackAsComment;
        FilterOutVirtualAppointments = filterOutVirtualAppointments;
    }

    public abstract bool IsEqual(IPmsSettings other);
}
