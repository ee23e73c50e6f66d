/*
 * Lists outcome codes for reading organisation details: 1 allowed, 2 denied, -1 technical error.
 */
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

internal enum GetOrganisationOutcome
{
    [DisplayName("Technical error")]
    TechnicalError = -1,
    [DisplayName("Access allowed")]
    AccessAllowed = 1,
    [DisplayName("Access denied")]
    AccessDenied = 2,
}
