/*
 * Opens an EMIS Web session over one new connector: InitializeWithId with the practice's
 * connection settings, then Logon with the login ID it returns and the user's credentials. Only
 * the successful-initialise and autologon outcomes reach Logon; any other outcome throws
 * PmsAuthenticationException with the outcome number and error text. The session ID comes from
 * Logon; the initialisation's SessionId is not read.
 */
using EM_PACC;
using PmsAdapters.Exceptions;

namespace PmsAdapters.EmisWeb;

/// <summary>
/// Opens an EMIS API session with the practice's settings.
/// </summary>
public static class EmisWebInitialiser
{
    private const int ApplicationType = 2;

    public static void Authenticate(EmisWebSettings settings, out string? sessionId, out IEmisWebConnector connector)
    {
        connector = new EmisWebConnector(new PatientAccessEMISWebV4_1());

        var initialisation = connector.InitializeWithId(ApplicationType, settings.IpAddress, settings.Uci, settings.VolumeGroup, settings.Database, settings.SupplierId);
        if (initialisation.Outcome != (int)InitializeWithIdOutcome.SuccessfulInitialise &&
            initialisation.Outcome != (int)InitializeWithIdOutcome.SuccessfulAutologon)
        {
            throw new PmsAuthenticationException($"EmisWeb initialisation failed with outcome {initialisation.Outcome}. {initialisation.Error}");
        }

        sessionId = connector.Logon(initialisation.LoginId, settings.Username, settings.Password);
    }
}
