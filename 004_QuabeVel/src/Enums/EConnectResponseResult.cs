/*
 * Outcomes of a Connect response check: okay, too old, malformed, unauthorised or unknown.
 */
namespace QuabeVel.Enums
{
    public enum EConnectResponseResult
    {
        ResponseOkay,
        RequestTooOld,
        ResponseMalformed,
        NotAuthorised,
        Unknown
    }
}
