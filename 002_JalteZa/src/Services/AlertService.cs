/*
 * Keeps a UI-bound list of notifications, adding each message at once and, when a positive delay
 * is given, removing it after that many milliseconds; every change to the list is marshalled onto
 * the WPF dispatcher thread.
 */
using JalteZa.Contracts;
using JalteZa.Enums;
using JalteZa.Models;
using Shared.Core.Contracts;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;

namespace JalteZa.Services;

public class AlertService : IAlertService
{
    public ObservableCollection<Notification> Notifications { get; private set; } = [];
    private readonly CancellationToken _globalCancellationToken;

    public AlertService(ICancellationTokenService cancellationTokenService)
    {
        _globalCancellationToken = cancellationTokenService.Token;
    }

    public void SendMessage(string message, MessageType type, int delay = 5000)
    {
        Notification notification = new() {Message = message, Type = type};
        Add(notification);
        // A delay of zero or less keeps the notification until DiscardMessage removes it.
        if (delay > 0)
        {
            // The removal runs on a background task, which is why Remove goes through the
            // dispatcher.
            Task task = new (async () =>
            {
                await Task.Delay(delay);
                Remove(notification);
            }, _globalCancellationToken);

            task.Start();  
        }
    }

    public void DiscardMessage(Notification notification)
    {
        Remove(notification);
    }

    private void Add(Notification notification)
    {
        Application.Current.Dispatcher.Invoke((() =>
        {
            Notifications.Add(notification);
        }));
    }

    private void Remove(Notification notification)
    {
        Application.Current.Dispatcher.Invoke((() =>
        {
            Notifications.Remove(notification);
        }));
    }
}
