/*
 * Lists outcome codes for fetching appointment sessions; code 1 is named AccessAllowed but
 * displays as "Successful".
 */
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

internal enum GetAppointmentSessionsOutcome
{
    [DisplayName("Technical error")]
    TechnicalError = -1,
    [DisplayName("Successful")]
    AccessAllowed = 1,
    [DisplayName("Access denied")]
    AccessDenied = 2,
    [DisplayName("Nothing to return")]
    NothingToReturn = 3,
}
