// Stand-in for Windows' System.ServiceProcess.ServiceBase, compiled into QuabeVel only off Windows,
// where the real one throws PlatformNotSupportedException. Run starts the service in this process.
namespace System.ServiceProcess;

public class ServiceBase : IDisposable
{
    protected virtual void OnStart(string[] args)
    {
    }

    protected virtual void OnStop()
    {
    }

    public static void Run(ServiceBase service)
    {
        service.OnStart(Environment.GetCommandLineArgs().Skip(1).ToArray());
    }

    public void Dispose()
    {
    }
}
