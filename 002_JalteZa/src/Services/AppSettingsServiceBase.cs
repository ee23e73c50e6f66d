/*
 * Loads QuabeVelSettings from a fixed JSON file at construction and reloads it whenever the file
 * is written, raising SettingsUpdated with each parsed copy. A background task holds a
 * FileSystemWatcher and blocks until the shared cancellation token fires, then disposes it. Saving
 * is left to derived classes through SetSettings.
 */
using System.IO;
using System.Threading;
using System.Text.Json;
using Shared.Core.Contracts;
using Shared.Core.Models;
using JalteZa.Contracts;

namespace JalteZa.Services;

public abstract class AppSettingsServiceBase : IAppSettingsService
{
    protected readonly IFileWorker FileWorker;
    private readonly CancellationToken _stoppingToken;

    public QuabeVelSettings Settings { get; private set; }

    public event EventHandler<QuabeVelSettings> SettingsUpdated;

    public AppSettingsServiceBase(IFileWorker fileWorker, ICancellationTokenService cancellationTokenService)
    {
        FileWorker = fileWorker;
        _stoppingToken = cancellationTokenService.Token;
        GetSettings();
        ListenForSettingsChanges();
    }

    public void GetSettings()
    {
        try
        {
            string file = FileWorker.GetFileContents("C:\\ProgramData\\Mivabex\\QuabeVel\\Settings.json");
            // A null or empty result leaves Settings unchanged, so it stays null until a first
            // successful read.
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            QuabeVelSettings newSettings = JsonSerializer.Deserialize<QuabeVelSettings>(file);
            if (newSettings != null)
            {
                // Handlers are invoked before Settings is assigned, so during the event the
                // property still holds the previous value and the new object arrives only as the
                // event argument.
                OnSettingsUpdated(newSettings);
                Settings = newSettings;
            }
        }
        catch (JsonException)
        {
        }
        catch (Exception)
        {
        }
    }

    protected virtual void OnSettingsUpdated(QuabeVelSettings settings)
    {
        SettingsUpdated?.Invoke(this, settings);
    }

    private async Task ListenForSettingsChanges()
    {
        await Task.Run(() =>
        {
            // If the folder does not exist when this runs, no watcher is created and later changes
            // to the file are not picked up.
            if (Directory.Exists("C:\\ProgramData\\Mivabex\\QuabeVel\\"))
            {
                using FileSystemWatcher watcher = new("C:\\ProgramData\\Mivabex\\QuabeVel\\");
                watcher.NotifyFilter = NotifyFilters.LastWrite;
                watcher.Filter = "Settings.json";
                watcher.EnableRaisingEvents = true;
                watcher.Changed += (sender, args) =>
                {
                    GetSettings();
                };
                WaitHandle.WaitAny([_stoppingToken.WaitHandle]);
            }
        }, _stoppingToken);
    }

    public abstract void SetSettings(QuabeVelSettings settings);
}
