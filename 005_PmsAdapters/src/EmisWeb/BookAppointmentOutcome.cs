/*
 * Names the integer booking outcome codes for display: -1 is a technical error and 1 is success.
 */
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

internal enum BookAppointmentOutcome
{
    [DisplayName("Technical error")]
    TechnicalError = -1,

    [DisplayName("Successful")]
    Successful = 1,

    [DisplayName("Access denied")]
    AccessDenied = 2,

    [DisplayName("No data found")]
    NoDataFound = 3,
}
