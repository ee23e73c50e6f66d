/*
 * Lists outcome codes for initialising a connection. Both 1 (initialise) and 4 (autologon) report
 * success, while -1 refers the caller to the separate error value.
 */
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

internal enum InitializeWithIdOutcome
{
    [DisplayName("Refer to error")]
    ReferToError = -1,
    [DisplayName("Successful initialise")]
    SuccessfulInitialise = 1,
    [DisplayName("Server connection error")]
    ServerConnectionError = 2,
    [DisplayName("Unmatched Supplier ID")]
    UnmatchedSupplierId = 3,
    [DisplayName("Successful autologon")]
    SuccessfulAutologon = 4
}
