/*
 * Lists the results of marking an appointment arrived; Arrived is the default value, 0.
 */
namespace PmsAdapters.Enums;

public enum EArrivalResult
{
    Arrived,
    PmsInternalError,
    AppointmentAlreadyArrived,
    AppointmentStatusIncompatible,
    PermissionDenied,
    AppointmentNotFound,
    Unknown,
    Failure
}
