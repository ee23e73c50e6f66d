/*
 * Declares control of services by name: an asynchronous listing of connected services, start,
 * stop, restart, kill and remove, plus a polling method and a ServicesStatusUpdated event carrying
 * a ServiceStatusSummary.
 */
using Shared.Core.Models;
using System;
using System.Threading.Tasks;

namespace JalteZa.Contracts
{
    public interface IServiceController
    {
        event EventHandler<ServiceStatusSummary> ServicesStatusUpdated;

        Task<MivabexService[]> GetConnectedServices();

        void KillService(string serviceName);

        void PollForStatusUpdates();

        void RemoveService(string serviceName);

        void RestartService(string serviceName);

        void StartService(string serviceName);

        void StopService(string serviceName);
    }
}
