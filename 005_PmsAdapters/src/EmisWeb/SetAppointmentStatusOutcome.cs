/*
 * Lists outcome codes for setting an appointment's status. Besides success and denial they
 * separate already-set, incompatible-status and unbooked-slot cases, with 99 meaning unexpected
 * and -1 technical.
 */
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

internal enum SetAppointmentStatusOutcome
{
    [DisplayName("Technical error")]
    TechnicalError = -1,
    [DisplayName("Success")]
    Success = 1,
    [DisplayName("Access denied")]
    AccessDenied = 2,
    [DisplayName("Status already set")]
    StatusAlreadySet = 3,
    [DisplayName("Incompatible with current status")]
    IncompatibleWithCurrentStatus = 4,
    [DisplayName("Slot is not booked")]
    SlotIsNotBooked = 5,
    [DisplayName("Unexpected error")]
    UnexpectedError = 99
}
