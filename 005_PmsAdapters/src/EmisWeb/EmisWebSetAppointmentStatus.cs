/*
 * Lists appointment status codes with display names: 1 Arrived, 2 Left, 3 Sentin.
 */
using Shared.Core.Extensions;

namespace PmsAdapters.EmisWeb;

internal enum EmisWebSetAppointmentStatus
{
    [DisplayName("Arrived")]
    Arrived = 1,
    [DisplayName("Left")]
    Left = 2,
    [DisplayName("Sentin")]
    Sentin = 3,
}
