/*
 * Reads Windows service states directly on this machine. Each polling cycle of
 * ServiceControllerBase calls GetServicesStatus here for a summary of two named services.
 * RestartService and StartService run the base implementation and then restart the polling loop
 * when Poll shows it has stopped, for example after an InvalidOperationException ended it.
 */
using JalteZa.Contracts;
using Shared.Core.Contracts;
using IServiceController = JalteZa.Contracts.IServiceController;
using Shared.Core.Models;
using System;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace JalteZa.Services
{
    public sealed class EPServiceController : ServiceControllerBase, IServiceController
    {
        public EPServiceController(TcpClientService tcpClient, ICancellationTokenService tokenService)
            : base(tcpClient, tokenService.Token)
        {
        }

        /// <summary>
        /// Nothing is awaited, so this runs synchronously. Each call opens a new controller per
        /// service and disposes it after reading Status.
        /// </summary>
        protected override async Task<ServiceStatusSummary> GetServicesStatus()
        {
            return new ServiceStatusSummary
            {
                QuabeVel = ServiceStatus("QuabeVel"),
                TeamViewer = ServiceStatus("TeamViewer")
            };
        }

        public override void RestartService(string serviceName)
        {
            base.RestartService(serviceName);
            if (!Poll)
                PollForStatusUpdates();
        }

        public override void StartService(string serviceName)
        {
            base.StartService(serviceName);
            if (!Poll)
                PollForStatusUpdates();
        }

        private ServiceControllerStatus ServiceStatus(string serviceName)
        {
            try
            {
                using System.ServiceProcess.ServiceController service = new System.ServiceProcess.ServiceController(serviceName);
                return service.Status;
            }
            catch (Exception ex)
            {
                // On any failure, such as a service that is not installed, this returns the enum
                // default 0, which is not a named ServiceControllerStatus member because Stopped
                // is 1.
                return default;
            }
        }
    }
}
