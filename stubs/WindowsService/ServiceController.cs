// Stand-in for Windows' System.ServiceProcess.ServiceController, compiled into QuabeVel only off
// Windows, where the real one throws PlatformNotSupportedException. The service manager's state is
// one file per installed service in services/ of the working folder, holding its status name
// (Running, Stopped), which stubs/bin's net.exe, taskkill.exe and sc.exe keep.
namespace System.ServiceProcess;

public class ServiceController : IDisposable
{
    private readonly string _serviceName;

    public ServiceController(string name)
    {
        _serviceName = name;
    }

    public ServiceControllerStatus Status
    {
        get
        {
            var file = Path.Combine("services", _serviceName);
            if (!File.Exists(file))
            {
                throw new InvalidOperationException($"Service {_serviceName} was not found on computer '.'.");
            }
            return Enum.Parse<ServiceControllerStatus>(File.ReadAllText(file).Trim());
        }
    }

    public void Dispose()
    {
    }
}
