/*
 * Starts a task that runs NamedPipe.Listen on the pipe "jcspipe", then subscribes to
 * NamedPipe.MessageReceived so that each received message is appended to LoggedContent for
 * display. Appends happen only while UpdateLogList is true. The pause command flips that flag and
 * the button label together. The clear command empties the shown list. The list is capped by
 * dropping the oldest entry once it reaches 500.
 */
using JalteZa.Core;
using Shared.Core;
using Shared.Core.Contracts;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace JalteZa.MVVM.ViewModel
{
    internal class Logs : Core.ViewModel
    {
        public ObservableCollection<string> LoggedContent { get; set; }

        private string _logListUpdateStatusButtonText = "Pause";

        public string LogListUpdateStatusButtonText
        {
            get { return _logListUpdateStatusButtonText; }
            set
            {
                _logListUpdateStatusButtonText = value;
                OnPropertyChanged(nameof(LogListUpdateStatusButtonText));
            }
        }

        private bool _updateLogList = true;
        public bool UpdateLogList
        {
            get { return _updateLogList; }
            set
            {
                _updateLogList = value;
                OnPropertyChanged(nameof(UpdateLogList));
            }
        }

        public ICommand PauseLogUpdatesCommand { get; set; }
        public ICommand ClearLogFileCommand { get; set; }

        public Logs(ICancellationTokenService cancellationTokenService)
        {
            // The label names the action the next click performs: "Pause" while updating, "Resume"
            // while paused.
            PauseLogUpdatesCommand = new RelayCommand((o) =>
            {
                if (UpdateLogList)
                {
                    UpdateLogList = false;
                    LogListUpdateStatusButtonText = "Resume";
                }
                else
                {
                    UpdateLogList = true;
                    LogListUpdateStatusButtonText = "Pause";
                }
            });

            // Only the in-memory list is emptied; messages that arrive later keep appending to it.
            ClearLogFileCommand = new RelayCommand((o) => LoggedContent?.Clear());

            LoggedContent = new ObservableCollection<string>();

            // The token is given to the Task constructor, not to Listen, so it can only stop the
            // task from starting if it is already cancelled.
            var namedPipeServer = new System.Threading.Tasks.Task(() => NamedPipe.Listen("jcspipe"), cancellationTokenService.Token);

            namedPipeServer.Start();

            NamedPipe.MessageReceived += (sender, logContent) =>
            {
                // While paused, incoming messages are dropped, not buffered, so they never appear
                // after resuming.
                if (_updateLogList)
                {
                    // The collection is bound to the view, so it is changed on the dispatcher
                    // thread; the event may be raised from the listener task's thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        LoggedContent.Add(logContent);

                        // The check runs after the add, so the list is trimmed back to 499 each
                        // time it reaches 500. For example, 499 entries plus one makes 500, then
                        // index 0 is removed, leaving 499.
                        if (LoggedContent.Count >= 500)
                        {
                            LoggedContent.RemoveAt(0);
                        }
                    });
                }
            };
        }
    }
}
