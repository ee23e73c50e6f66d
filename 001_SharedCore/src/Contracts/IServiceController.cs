/*
 * Contract for managing service lifecycles, with every operation keyed only by a service name.
 */
namespace Shared.Core.Contracts;

public interface IServiceController
{
    void StartService(string serviceName);

    void StopService(string serviceName);

    void RestartService(string serviceName);

    void KillService(string serviceName);

    void RemoveService(string serviceName);
}
