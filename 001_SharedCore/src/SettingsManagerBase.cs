using System.Text.Json;
using Shared.Core.Contracts;

namespace Shared.Core;

/// <summary>
/// Reads and writes one JSON settings file.
/// </summary>
public abstract class SettingsManagerBase<T> where T : class
{
    private readonly IFileWorker _fileWorker;
    private readonly string _path;

    protected SettingsManagerBase(IFileWorker fileWorker, string path)
    {
        _fileWorker = fileWorker;
        _path = path;
    }

    /// <summary>
    /// Null when the file is missing, empty or not valid JSON of T.
    /// </summary>
    public T? GetSettingsFromFile()
    {
        var contents = _fileWorker.GetFileContents(_path);
        if (string.IsNullOrWhiteSpace(contents))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<T>(contents);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public bool UpdateSettings(T settings) => _fileWorker.WriteToFile(_path, JsonSerializer.Serialize(settings));
}
