/*
 * Lists logon outcome codes whose member names repeat InitializeWithIdOutcome's, so go by the
 * display names: 1 successful, 2 session expired, 3 unsuccessful, 4 invalid ID.
 */
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

internal enum LogonOutcome
{
    [DisplayName("Technical error")]
    ReferToError = -1,
    [DisplayName("Successful logon")]
    SuccessfulInitialise = 1,
    [DisplayName("Initialize authentication session expired")]
    ServerConnectionError = 2,
    [DisplayName("Unsuccessful logon")]
    UnmatchedSupplierId = 3,
    [DisplayName("Invalid login ID/access denied")]
    SuccessfulAutologon = 4
}
