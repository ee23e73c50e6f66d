/*
 * Carries out machine-level and self-maintenance actions: it reports the state of two Windows
 * services, restarts the computer, saves settings, and drives an external updater executable with
 * an update, rollback or restart command. Update and rollback first kill two named processes, then
 * prepare files through UpdateHelper, and only then launch the updater. Restart goes straight to
 * the updater without killing anything. Every process launch goes through the inherited Execute.
 */
using Shared.Core.Contracts;
using Shared.Core.Models;
using System.Diagnostics;
using System.ServiceProcess;

namespace QuabeVel
{
    public class AppController : Shared.Core.ServiceController
    {
        private readonly UpdateHelper _updateHelper;
        private readonly SettingsManager _settingsManager;

        public AppController(IFileWorker fileWorker, SettingsManager settingsManager)
        {
            _updateHelper = new UpdateHelper(fileWorker);
            _settingsManager = settingsManager;
        }

        public ServiceStatusSummary ServiceStatuses()
        {
            return new ServiceStatusSummary
            {
                QuabeVel = ServiceStatus("QuabeVel"),
                TeamViewer = ServiceStatus("TeamViewer"),
            };
        }

        public void ShutDownComputer()
        {
            // Passes /r (restart rather than power off), /f (force running apps closed) and /t 00
            // (no delay) to shutdown.exe.
            Execute("/r /f /t 00", "shutdown.exe", 10000);
        }

        public void UpdateClientServicesSettings(QuabeVelSettings settings)
        {
            _settingsManager.UpdateSettings(settings);
            // Settings are saved before the restart is requested, because LanvaRia reads its
            // settings file only when it is constructed; the new values take hold after the
            // restart.
            RestartSelf();
        }

        public async Task UpdateSelf(string url, string[] entities, CancellationToken stoppingToken)
        {
            StopExecutable("LanvaRia");
            StopExecutable("MivabexServiceUpdater");

            // Runs only after both processes are stopped, and the updater binary is refreshed
            // before it is launched with the update command.
            await _updateHelper.DownloadAndExtract(url, entities, stoppingToken);
            _updateHelper.UpdateMivabexServiceUpdater();

            var serviceUpdaterPath = Path.Combine("C:\\Program Files (x86)\\Mivabex\\MivabexServiceUpdater\\", "MivabexServiceUpdater.exe");
            Execute("update", serviceUpdaterPath, 10000);
        }

        public void RollbackSelf()
        {
            StopExecutable("LanvaRia");
            StopExecutable("MivabexServiceUpdater");

            _updateHelper.RollbackMivabexServiceUpdater();

            var serviceUpdaterPath = Path.Combine("C:\\Program Files (x86)\\Mivabex\\MivabexServiceUpdater\\", "MivabexServiceUpdater.exe");
            Execute("rollback", serviceUpdaterPath, 10000);
        }

        public void RestartSelf()
        {
            var serviceUpdaterPath = Path.Combine("C:\\Program Files (x86)\\Mivabex\\MivabexServiceUpdater\\", "MivabexServiceUpdater.exe");
            Execute("restart", serviceUpdaterPath, 10000);
        }

        public bool StopExecutable(string executableName)
        {
            try
            {
                // No matching process gives an empty array and a true result. The first Kill that
                // throws ends the loop, leaving any later processes running, and returns false.
                var runningExecutables = Process.GetProcessesByName(executableName);
                foreach (var executable in runningExecutables)
                {
                    executable.Kill();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private ServiceControllerStatus ServiceStatus(string serviceName)
        {
            try
            {
                using var sc = new System.ServiceProcess.ServiceController(serviceName);
                return sc.Status;
            }
            catch (Exception)
            {
                // A missing or unreachable service ends up here; default is 0, which matches no
                // named ServiceControllerStatus value.
                return default(ServiceControllerStatus);
            }
        }
    }
}
