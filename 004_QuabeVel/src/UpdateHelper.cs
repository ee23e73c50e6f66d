/*
 * Downloads update zips for named apps into a fixed Updates folder under the Mivabex install
 * directory and unpacks them there. It also swaps the installed MivabexServiceUpdater folder for
 * the one left in Updates, keeping the previous copy in Backups so it can be restored. All
 * file-system work goes through the injected IFileWorker, and downloads go through
 * HttpClient.Client. UpdateMivabexServiceUpdater expects an extracted MivabexServiceUpdater folder
 * in Updates. RollbackMivabexServiceUpdater relies on the copy that the update moved into Backups.
 */
using Shared.Core.Contracts;

namespace QuabeVel;

internal class UpdateHelper
{
    private readonly IFileWorker _fileWorker;
    internal UpdateHelper(IFileWorker fileWorker)
    {
        _fileWorker = fileWorker;
    }
    internal async Task DownloadAndExtract(string url, string[] apps, CancellationToken stoppingToken)
    {
        if (!_fileWorker.DirectoryExists("C:\\Program Files (x86)\\Mivabex\\Updates\\"))
        {
            _fileWorker.CreateDirectory("C:\\Program Files (x86)\\Mivabex\\Updates\\");
        }
        foreach (var app in apps)
        {
            HttpClient.Client client = new (url + "/" + app + ".zip", false);
            await client.Download(Path.Combine("C:\\Program Files (x86)\\Mivabex\\Updates\\", app + ".zip"), null, null);
            // After each download, every file currently in Updates is passed to ExtractFromZip and
            // then deleted, not only the zip just fetched.
            foreach (string file in _fileWorker.ListDirectoryFiles("C:\\Program Files (x86)\\Mivabex\\Updates\\"))
            {
                _fileWorker.ExtractFromZip(file);
                _fileWorker.DeleteFile(file);
            }
        }
    }
    internal void UpdateMivabexServiceUpdater()
    {
        if (!_fileWorker.DirectoryExists("C:\\Program Files (x86)\\Mivabex\\Backups\\"))
        {
            _fileWorker.CreateDirectory("C:\\Program Files (x86)\\Mivabex\\Backups\\");
        }
        if (_fileWorker.DirectoryExists(Path.Combine("C:\\Program Files (x86)\\Mivabex\\Updates\\", "MivabexServiceUpdater")))
        {
            // The installed copy is moved to Backups before the new copy is moved in, so the
            // install path is empty when the second move runs.
            _fileWorker.MoveDirectory(
                "MivabexServiceUpdater",
                "C:\\Program Files (x86)\\Mivabex\\",
                "C:\\Program Files (x86)\\Mivabex\\Backups\\");
            _fileWorker.MoveDirectory(
                "MivabexServiceUpdater",
                "C:\\Program Files (x86)\\Mivabex\\Updates\\",
                "C:\\Program Files (x86)\\Mivabex\\");
        }
    }
    internal void RollbackMivabexServiceUpdater()
    {
        if (_fileWorker.DirectoryExists(Path.Combine("C:\\Program Files (x86)\\Mivabex\\Backups\\", "MivabexServiceUpdater")))
        {
            // The installed copy is deleted first so that the backup can be moved back into the
            // same path.
            _fileWorker.DeleteDirectory(Path.Combine("C:\\Program Files (x86)\\Mivabex\\", "MivabexServiceUpdater"));
            _fileWorker.MoveDirectory(
                "MivabexServiceUpdater",
                "C:\\Program Files (x86)\\Mivabex\\Backups\\",
                "C:\\Program Files (x86)\\Mivabex\\");
        }
    }
}
