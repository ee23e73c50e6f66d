/*
 * Alert message text and its MessageType; Message must be set when the object is created.
 */
using JalteZa.Enums;

namespace JalteZa.Models
{
    public class Notification
    {
        public required string Message { get; set; }
        public MessageType Type { get; set; }
    }
}
