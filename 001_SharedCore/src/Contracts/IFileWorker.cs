/*
 * Abstracts file and directory operations for callers; most of the write, delete, create, move and
 * extract methods return a bool instead of void.
 */
using System;

namespace Shared.Core.Contracts;

public interface IFileWorker
{
    bool FileExists(string path);
    
    bool AppendToFile(string filePath, string fileContent);

    bool DeleteDirectory(string path);

    bool DeleteFile(string path);

    bool DeleteFilesBeforeDate(string path, DateTime date);

    bool DirectoryExists(string path);

    bool CreateDirectory(string path);

    bool ExtractFromZip(string archivePath, string destinationPath);

    /// <summary>
    /// This overload takes no destination, so where the archive's contents go is left to the
    /// implementation.
    /// </summary>
    bool ExtractFromZip(string archivePath);

    string GetFileContents(string path);

    string[] ListDirectoryFiles(string path);

    string[] ListNestedDirectories(string path);

    bool MoveDirectory(string directoryName, string containingDirectory, string moveToDirectory);

    bool WriteToFile(string filePath, string fileContent);
}
