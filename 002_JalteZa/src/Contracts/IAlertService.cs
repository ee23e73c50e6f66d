/*
 * Declares alerts: messages sent with a MessageType go into an observable Notifications collection
 * and can be discarded one at a time.
 */
using JalteZa.Enums;
using JalteZa.Models;
using System.Collections.ObjectModel;

namespace JalteZa.Contracts
{
    public interface IAlertService
    {
        ObservableCollection<Notification> Notifications { get; }

        void DiscardMessage(Notification notification);

        /// <summary>
        /// Callers that leave out delay get 5000.
        /// </summary>
        void SendMessage(string message, MessageType type, int delay = 5000);
    }
}
