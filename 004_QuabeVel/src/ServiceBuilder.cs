/*
 * Runs the program as a Windows service whose callbacks start and stop a generic .NET host on its
 * own thread. Start creates the log folder, replaces the logging providers, and registers the
 * shared managers, HTTP clients, error handling and background workers. It then blocks in Run
 * until the host stops. Stop ends the host, disposes it and waits for that thread to finish.
 */
using System.IO;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using QuabeVel.Calling;
using QuabeVel.Contracts;
using QuabeVel.Errors;
using QuabeVel.Http;
using QuabeVel.Logging;
using QuabeVel.Models;
using QuabeVel.Workers;
using Shared.Core;
using Shared.Core.Contracts;

namespace QuabeVel
{
    public class ServiceBuilder : ServiceBase
    {
        private readonly string _key = "<SERVICE_KEY_PLACEHOLDER>";

        private Thread _runningThread;
        private IHost _host;

        /// <summary>
        /// Start blocks inside Run, so it is given its own thread to let OnStart return promptly to
        /// the service control manager.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            //To ease debugging, create a service execution thread.
            _runningThread = new Thread(() => { Start(args); });

            _runningThread.Start();
        }

        protected override void OnStop()
        {
            // Waits for the host to stop, so the service manager is told only once it has.
            Stop().GetAwaiter().GetResult();
        }

        public void Start(string[] args)
        {
            CheckAndCreateRequiredDirectories();

            var builder = Host.CreateApplicationBuilder(args);

            //Clear existing loggers and use the custom console logger
            builder.Logging.ClearProviders();

            // After ClearProviders this is the only logging provider, so the host's default
            // providers no longer receive output.
            builder.Logging.AddColorConsoleLogger();

            var keyBytes = Encoding.UTF8.GetBytes(_key);

            // Setup services
            builder.Services.AddSingleton<IFileWorker, FileWorker>();

            builder.Services.AddTransient<Utils>();
            builder.Services.AddSingleton<CallReplacementService>();

            // Singletons hold one shared instance for the host's lifetime, so the state in the
            // settings, session and routing managers is seen by every worker. Transients get a new
            // instance on each resolution.
            builder.Services.AddSingleton<SettingsManager>();
            builder.Services.AddSingleton<LanvaRia>();
            builder.Services.AddSingleton<ISessionManager, SessionManager>();

            builder.Services.AddSingleton<IRequestManagerBase<ConnectRequestOffspringIndulgence>, ConnectRequestManager>();

            builder.Services.AddTransient<ConnectResponseInterpreter>();
            builder.Services.AddSingleton<ConnectRequestRouter>();
            
            builder.Services.AddTransient<IntegrationPollingHttpClient>();
            builder.Services.AddTransient<PmsSettingsHttpClient>();
            builder.Services.AddTransient<CallingSettingsHttpClient>();
            builder.Services.AddTransient<AdminHttpClient>();
            builder.Services.AddTransient<CallPatientHttpClient>();
            
            builder.Services.AddSingleton<IErrorHandler, ErrorHandler>();
            builder.Services.AddSingleton<IErrorEmitter, ErrorEmitter>();
            
            builder.Services.AddTransient<AppController>();

            //List all hosted services (also known as background services)
            builder.Services.AddHostedService<TcpWorker>();
            builder.Services.AddHostedService<UdpWorker>();
            builder.Services.AddHostedService<AdminWorker>();
            builder.Services.AddHostedService<SessionWorker>();
            builder.Services.AddHostedService<ConnectWorker>();
            builder.Services.AddHostedService<CallingWorker>();

            _host = builder.Build();
            // Run blocks until the host shuts down, which keeps the service thread alive for the
            // life of the service.
            _host.Run();
        }

        public async Task Stop()
        {
            if (_host != null)
            {
                // Stopping before Dispose lets the hosted services shut down first. Join then
                // waits for Run on the service thread to return.
                await _host.StopAsync(CancellationToken.None);
            }

            _host?.Dispose();
            _runningThread?.Join();
        }

        private void CheckAndCreateRequiredDirectories()
        {
            var paths = new[]
            {
                "C:\\ProgramData\\Mivabex\\QuabeVel\\Logs\\"
            };

            foreach (var path in paths)
            {
                // CreateDirectory creates any missing parent folders and does nothing when the
                // folder exists. Because this runs before the host is built, the folder is there
                // before any worker starts.
                Directory.CreateDirectory(path);
            }
        }
    }
}
