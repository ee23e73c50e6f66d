/*
 * Lists outcome codes for listing booked patients, where 1 means matches were found and 3 means
 * there were none.
 */
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

internal enum GetBookedPatientsOutcome
{
    [DisplayName("Technical error")]
    TechnicalError = -1,
    [DisplayName("Found some matches")]
    FoundSomeMatches = 1,
    [DisplayName("Access denied")]
    AccessDenied = 2,
    [DisplayName("No patients")]
    NoPatients = 3,
}
