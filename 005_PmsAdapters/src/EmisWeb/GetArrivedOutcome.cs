/*
 * Lists outcome codes for listing arrived appointments, where 3 means none were found, unlike -1
 * (technical error) and 2 (denial).
 */
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

internal enum GetArrivedOutcome
{
    [DisplayName("Technical error")]
    TechnicalError = -1,
    [DisplayName("Found some matches")]
    FoundSomeMatches = 1,
    [DisplayName("Access denied")]
    AccessDenied = 2,
    [DisplayName("No appointments")]
    NoAppointments = 3,
}
