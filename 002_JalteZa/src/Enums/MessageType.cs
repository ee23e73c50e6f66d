/*
 * Categories for alerts passed to IAlertService.SendMessage: info, error, success, warning.
 */
namespace JalteZa.Enums
{
    public enum MessageType
    {
        Info,
        Error,
        Success,
        Warning
    }
}
