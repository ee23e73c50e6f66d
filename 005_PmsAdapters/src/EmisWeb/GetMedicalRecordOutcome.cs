/*
 * Lists outcome codes for reading a medical record; unlike the other outcome enums it has no -1
 * technical error value.
 */
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

internal enum GetMedicalRecordOutcome
{
    [DisplayName("Access allowed")]
    AccessAllowed = 1,
    [DisplayName("Access denied")]
    AccessDenied = 2,
    [DisplayName("Patient not found")]
    PateientNotFound = 3,
    [DisplayName("Record is restricted")]
    RecordIsRestricted = 4,
}
