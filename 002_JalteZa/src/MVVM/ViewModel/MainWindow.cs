/*
 * Shell view model for the main window. It shows the alert service's notification collection and
 * opens the AppController page at construction. It maps navigation keys to a page and a matching
 * PageTitle. It opens the log window on demand, with at most one open at a time. Each log window
 * gets its own ViewModel.Logs, created with the shared cancellation token service. The Closed
 * handler clears the stored window so the next toggle can open a new one.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using JalteZa.Contracts;
using JalteZa.Core;
using JalteZa.MVVM.View;
using JalteZa.Services;
using Shared.Core.Contracts;
using System.Collections.ObjectModel;
using JalteZa.Models;

namespace JalteZa.MVVM.ViewModel
{
    public class MainWindow : Core.ViewModel
    {
        public NavigationService NavigationService { get; set; }
        public ObservableCollection<Notification> Notifications { get; set; }
        public ICommand Navigate { get; set; }
        public ICommand ToggleLogPanel { get; set; }
        public ICommand DiscardNotificationCommand { get; set; }


        private string _pageTitle = "Service Controller";
        public string PageTitle
        {
            get => _pageTitle;
            set
            {
                _pageTitle = value;
                OnPropertyChanged(nameof(PageTitle));
            }
        }

        private bool _showLogPanel = true;
        public bool ShowLogPanel
        {
            get { return _showLogPanel; }
            set
            {
                _showLogPanel = value;
                OnPropertyChanged(nameof(ShowLogPanel));
            }
        }

        /// <summary>
        /// Null whenever no log window is open; OnToggleLogWindow uses this to decide whether to
        /// create one, and LogWindow_Closed resets it.
        /// </summary>
        private JalteZa.MVVM.View.Logs _logWindow;
        private ICancellationTokenService _cancellationTokenService;

        public MainWindow(NavigationService navigationService, IAlertService alertService, ICancellationTokenService cancellationTokenService)
        {
            NavigationService = navigationService;
            // This assigns the alert service's collection object itself, so items the service adds
            // or discards show up in the bound view without copying.
            Notifications = alertService.Notifications;
            _cancellationTokenService = cancellationTokenService;

            // The starting page matches the default PageTitle "Service Controller"; change both
            // together.
            NavigationService.NavigateTo<AppController>();

            Navigate = new RelayCommand(OnNavigate, null);

            ToggleLogPanel = new RelayCommand(OnToggleLogWindow);

            DiscardNotificationCommand = new RelayCommand(o =>
            {
                // The command parameter must be a Notification; any other object makes the cast
                // throw InvalidCastException.
                alertService.DiscardMessage((Notification)o);
            });
        }

        private void OnNavigate(object location)
        {
            // Only string values equal to one of these keys match. Any other key, or a non-string
            // parameter, leaves both the page and the title unchanged.
            switch (location)
            {
                case "home":
                    PageTitle = "Service Controller";
                    NavigationService.NavigateTo<AppController>();
                    break;
                case "settings":
                    PageTitle = "Service Settings";
                    NavigationService.NavigateTo<Settings>();
                    break;
                case "connected-services":
                    PageTitle = "Connected Services";
                    NavigationService.NavigateTo<ConnectedServices>();
                    break;
                case "calling-tester":
                    PageTitle = "Calling Tester";
                    NavigationService.NavigateTo<CallingTester>();
                    break;
                case "activators":
                    PageTitle = "PMS Activators";
                    NavigationService.NavigateTo<Activators>();
                    break;
                case "ping":
                    PageTitle = "Service Ping";
                    NavigationService.NavigateTo<ServicePing>();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// This only opens a window. If one is already open (_logWindow is not null), the call does
        /// nothing.
        /// </summary>
        private void OnToggleLogWindow(object obj)
        {
            // The work is dispatched back to the UI thread because a WPF window must be created
            // there. Each opening builds a fresh ViewModel.Logs, which starts its own pipe
            // listener task and event handler.
            if (_logWindow == null) new Task(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _logWindow = new JalteZa.MVVM.View.Logs()
                    {
                        DataContext = new ViewModel.Logs(_cancellationTokenService)
                    };
                    // The handler is attached before Show so that closing the window always clears
                    // _logWindow.
                    _logWindow.Closed += LogWindow_Closed;
                    _logWindow.Show();
                });
            }, _cancellationTokenService.Token).Start();
        }

        private void LogWindow_Closed(object sender, System.EventArgs e)
        {
            // Clearing the reference lets the next toggle create a new window instead of doing
            // nothing.
            _logWindow = null;
        }
    }
}
