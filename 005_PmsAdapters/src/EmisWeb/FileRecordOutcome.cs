/*
 * Gives display names to the integer outcomes of filing a record, where -1 means a technical
 * error.
 */
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

internal enum FileRecordOutcome
{
    [DisplayName("Technical error")]
    TechnicalError = -1,
    [DisplayName("Access allowed")]
    AccessAllowed = 1,
    [DisplayName("Access denied")]
    AccessDenied = 2,
}
