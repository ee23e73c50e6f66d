using System.Diagnostics;
using Shared.Core.Contracts;

namespace Shared.Core;

/// <summary>
/// Acts on this machine's Windows services by name through Windows' own tools. net.exe returns only
/// once the service has started or stopped, so a restart's start never meets a service still stopping.
/// </summary>
public class ServiceController : IServiceController
{
    private const int ToolTimeoutMilliseconds = 30000;

    public virtual void StartService(string serviceName) => Execute($"start {serviceName}", "net.exe", ToolTimeoutMilliseconds);

    public void StopService(string serviceName) => Execute($"stop {serviceName}", "net.exe", ToolTimeoutMilliseconds);

    public virtual void RestartService(string serviceName)
    {
        StopService(serviceName);
        StartService(serviceName);
    }

    public void KillService(string serviceName) => Execute($"/F /FI \"SERVICES eq {serviceName}\"", "taskkill.exe", ToolTimeoutMilliseconds);

    public void RemoveService(string serviceName) => Execute($"delete {serviceName}", "sc.exe", ToolTimeoutMilliseconds);

    /// <summary>
    /// Runs the program with the arguments and waits for it at most the timeout.
    /// </summary>
    protected void Execute(string arguments, string fileName, int timeoutMilliseconds)
    {
        using var process = Process.Start(new ProcessStartInfo(fileName, arguments)
        {
            UseShellExecute = false,
            CreateNoWindow = true
        });
        process?.WaitForExit(timeoutMilliseconds);
    }
}
