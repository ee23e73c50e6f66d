/*
 * Holds a booked list, a session holder list and a time string.
 */
namespace PmsAdapters.EmisWeb;

internal interface IBookedPatients
{
    BookedList BookedList { get; set; }

    SessionHolderList SessionHolderList { get; set; }

    string Time { get; set; }
}
