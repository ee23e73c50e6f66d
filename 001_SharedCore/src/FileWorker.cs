/*
 * Wraps System.IO file and directory calls so that failures come back as values instead of
 * exceptions. Void operations go through Try and return true or false. Reads return an empty
 * string or an empty array on failure. The existence checks pass straight through. Callers
 * therefore cannot tell a missing file from an unreadable one, and must check the returned flag or
 * emptiness themselves.
 */
using System.IO.Compression;
using Shared.Core.Contracts;

namespace Shared.Core;

/// <summary>
/// File system access that reports failure as false or an empty result instead of throwing.
/// </summary>
public class FileWorker : IFileWorker
{
    public bool FileExists(string path) => File.Exists(path);

    public bool AppendToFile(string filePath, string fileContent) => Try(() => File.AppendAllText(filePath, fileContent));

    public bool DeleteDirectory(string path) => Try(() => Directory.Delete(path, true));

    public bool DeleteFile(string path) => Try(() => File.Delete(path));

    public bool DeleteFilesBeforeDate(string path, DateTime date) => Try(() =>
    {
        // Compares each file's last write time, in local time, with the date, so a file written
        // exactly at the date is kept; a failure partway leaves earlier deletions done and returns
        // false.
        foreach (var file in Directory.GetFiles(path).Where(file => File.GetLastWriteTime(file) < date))
        {
            File.Delete(file);
        }
    });

    public bool DirectoryExists(string path) => Directory.Exists(path);

    public bool CreateDirectory(string path) => Try(() => Directory.CreateDirectory(path));

    /// <summary>
    /// The true flag overwrites files of the same name that already exist in the destination.
    /// </summary>
    public bool ExtractFromZip(string archivePath, string destinationPath) =>
        Try(() => ZipFile.ExtractToDirectory(archivePath, destinationPath, true));

    /// <summary>
    /// Extracts the archive into the folder that holds it.
    /// </summary>
    public bool ExtractFromZip(string archivePath) =>
        ExtractFromZip(archivePath, Path.GetDirectoryName(Path.GetFullPath(archivePath))!);

    public string GetFileContents(string path)
    {
        try
        {
            return File.ReadAllText(path);
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    public string[] ListDirectoryFiles(string path)
    {
        try
        {
            return Directory.GetFiles(path);
        }
        catch (Exception)
        {
            return [];
        }
    }

    public string[] ListNestedDirectories(string path)
    {
        try
        {
            return Directory.GetDirectories(path);
        }
        catch (Exception)
        {
            return [];
        }
    }

    /// <summary>
    /// Moves containingDirectory/directoryName to moveToDirectory/directoryName, replacing what
    /// stands there.
    /// </summary>
    public bool MoveDirectory(string directoryName, string containingDirectory, string moveToDirectory) => Try(() =>
    {
        var target = Path.Combine(moveToDirectory, directoryName);
        // Directory.Move fails when the target exists, so the old target is removed first; if the
        // move then fails, that old copy is already gone.
        if (Directory.Exists(target))
        {
            Directory.Delete(target, true);
        }
        Directory.Move(Path.Combine(containingDirectory, directoryName), target);
    });

    public bool WriteToFile(string filePath, string fileContent) => Try(() => File.WriteAllText(filePath, fileContent));

    /// <summary>
    /// Any exception, of any type, is swallowed here and becomes false.
    /// </summary>
    private static bool Try(Action action)
    {
        try
        {
            action();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
