/*
 * Contract holding a PMS provider's settings, session id and untyped connection, with a settings
 * check-and-update.
 */
using PmsAdapters.Contracts;

namespace QuabeVel.Contracts;

public interface ISessionManager
{
    string Provider { get; init; }
    
    IPmsSettings PmsSettings { get; }

    string? SessionId { get; set; }

    dynamic? Connection { get; set; }

    bool CheckAndUpdateSettings(IPmsSettings settings);
}
