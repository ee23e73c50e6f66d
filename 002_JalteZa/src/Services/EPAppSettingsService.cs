/*
 * Stores settings on this machine. It serialises the given settings to JSON, writes them to a
 * fixed file under ProgramData, and then asks the injected service controller to restart the
 * QuabeVel service. The restart is not attempted if the write throws.
 */
using JalteZa.Contracts;
using Shared.Core.Contracts;
using IServiceController = JalteZa.Contracts.IServiceController;
using Shared.Core.Models;
using System;
using System.Text.Json;

namespace JalteZa.Services
{
    public class EPAppSettingsService(IFileWorker fileWorker, IServiceController serviceController, ICancellationTokenService cancellationTokenService)
        : AppSettingsServiceBase(fileWorker, cancellationTokenService)
    {
        private readonly IServiceController _serviceController = serviceController;

        public override void SetSettings(QuabeVelSettings settings)
        {
            string settingsJson = JsonSerializer.Serialize(settings);
            this.FileWorker.WriteToFile("C:\\ProgramData\\Mivabex\\QuabeVel\\Settings.json", settingsJson);
            // Runs only if the write did not throw; a failure in either step goes to the caller.
            this._serviceController.RestartService("QuabeVel");
        }
    }
}
