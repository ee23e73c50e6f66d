namespace PmsAdapters.EmisWeb;

/// <summary>
/// What InitializeWithID gives back that Logon needs, with its outcome (InitializeWithIdOutcome)
/// and error text.
/// </summary>
public class EmisWebInitialisationResponse
{
    public string LoginId { get; set; }

    public string SessionId { get; set; }

    public int Outcome { get; set; }

    public string Error { get; set; }
}
