/*
 * Lists outcome codes for fetching a session's slots, where 3 means the session returned no slots.
 */
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

internal enum GetSlotsForSessionOutcome
{
    [DisplayName("Technical error")]
    TechnicalError = -1,
    [DisplayName("Successful")]
    Successful = 1,
    [DisplayName("Access denied")]
    AccessDenied = 2,
    [DisplayName("No slots")]
    NoSlots = 3,
}
