/*
 * Builds the dependency container in the constructor, shows the main window on startup and cancels
 * the shared token on exit. The settings file is read once, before the container is built, and
 * handed to the TCP client service so that service starts with them. The cancellation service is
 * created by hand for the same reason, so the token that service holds is the one OnExit cancels.
 * Which service-control and app-settings implementations are registered depends on whether the
 * process has admin privileges.
 */
using System.Windows;
using Microsoft.Extensions.DependencyInjection;

namespace JalteZa {

    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {

        private readonly Microsoft.Extensions.DependencyInjection.ServiceProvider _provider;

        private readonly string _key = "<encryption-key>";

        /// <summary>
        /// App Constructor
        /// </summary>
        public App() {
            var serviceCollection = new Microsoft.Extensions.DependencyInjection.ServiceCollection();
            var cancellationTokenService = new Shared.Core.CancellationTokenService();
            serviceCollection.AddSingleton<Shared.Core.Contracts.ICancellationTokenService>(cancellationTokenService);
            serviceCollection.AddSingleton<Shared.Core.Contracts.IFileWorker, Shared.Core.FileWorker>();
            // Checked once, at construction, so a change of privileges only takes effect after a
            // restart.
            if(PrivilegeDetection.HasAdminPrivileges())
            {
                serviceCollection.AddSingleton<JalteZa.Contracts.IServiceController, JalteZa.Services.EPServiceController>();
                serviceCollection.AddSingleton<JalteZa.Contracts.IAppSettingsService, JalteZa.Services.EPAppSettingsService>();
            } else
            {
                serviceCollection.AddSingleton<JalteZa.Contracts.IServiceController, JalteZa.Services.SPServiceController>();
                serviceCollection.AddSingleton<JalteZa.Contracts.IAppSettingsService, JalteZa.Services.SPAppSettingsService>();
            }
            var settings = System.Text.Json.JsonSerializer.Deserialize<Shared.Core.Models.QuabeVelSettings>(new Shared.Core.FileWorker().GetFileContents("C:\\ProgramData\\Mivabex\\QuabeVel\\Settings.json"));
            // A settings file holding the JSON literal null gives null here, so defaults are used
            // instead.
            if (settings == null)
            {
                settings = new Shared.Core.Models.QuabeVelSettings();
            }
            var tcpClientService = new JalteZa.Services.TcpClientService(settings, cancellationTokenService);
            serviceCollection.AddSingleton<JalteZa.Services.TcpClientService>(tcpClientService);
            serviceCollection.AddSingleton<JalteZa.Services.NavigationService>();
            serviceCollection.AddSingleton<JalteZa.Contracts.IAlertService, JalteZa.Services.AlertService>();
            serviceCollection.AddSingleton<JalteZa.Services.UdpCallService>();
            serviceCollection.AddSingleton<JalteZa.Services.ComPortCallService>();
            serviceCollection.AddSingleton<JalteZa.Contracts.ITcpCallService, JalteZa.Services.TcpCallService>();
            serviceCollection.AddSingleton<JalteZa.MVVM.ViewModel.MainWindow>();
            serviceCollection.AddSingleton<JalteZa.MVVM.ViewModel.AppController>();
            serviceCollection.AddSingleton<JalteZa.MVVM.ViewModel.Settings>();
            serviceCollection.AddSingleton<JalteZa.MVVM.ViewModel.ConnectedServices>();
            serviceCollection.AddSingleton<JalteZa.MVVM.ViewModel.CallingTester>();
            serviceCollection.AddSingleton<JalteZa.MVVM.ViewModel.Activators>();
            serviceCollection.AddSingleton<JalteZa.MVVM.ViewModel.ServicePing>();
            // The window is built through a factory so that its DataContext is already the
            // singleton main view model before anything shows it.
            serviceCollection.AddSingleton<JalteZa.MainWindow>(provider => new JalteZa.MainWindow
            {
                DataContext = provider.GetRequiredService<JalteZa.MVVM.ViewModel.MainWindow>()
            });
            // Lets other code resolve a view model by its Type; an unregistered type makes
            // GetRequiredService throw InvalidOperationException, and a type not deriving from
            // ViewModel fails the cast.
            serviceCollection.AddSingleton<System.Func<System.Type, JalteZa.Core.ViewModel>>(provider =>
            {
                return viewModelType => (JalteZa.Core.ViewModel)provider.GetRequiredService(viewModelType);
            });
            _provider = serviceCollection.BuildServiceProvider();
        }
        
        /// <summary>
        /// OnStartup
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                var mainWindow = _provider.GetRequiredService<JalteZa.MainWindow>();
                // The title ends with the entry assembly's version, or with nothing after the dash
                // if any part of that chain is null.
                mainWindow.Title = $"Mivabex Client Services Manager (WPF) - {System.Reflection.Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString()}";
                mainWindow.Show();
            } catch (InvalidOperationException ex)
            {
                // Resolution failures are written to the console and then rethrown, so startup
                // still fails.
                System.Console.WriteLine(ex.Message);
                throw;
            }
            base.OnStartup(e);
        }

        /// <summary>
        /// OnExit
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // Cancelling here signals everything holding the shared token, including the token
            // handed to the TCP client service.
            _provider.GetRequiredService<Shared.Core.Contracts.ICancellationTokenService>().Cancel();
            base.OnExit(e);
        }
    }
}
