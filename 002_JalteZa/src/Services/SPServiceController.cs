/*
 * Gets service states and restarts services by sending JSON commands over TCP rather than touching
 * local services. Each polling cycle of the base class sends a GetServicesStatuses request and
 * deserialises the reply into a summary. An empty reply yields null, which the poll loop skips
 * without raising an update.
 */
using JalteZa.Contracts;
using Shared.Core.Contracts;
using IServiceController = JalteZa.Contracts.IServiceController;
using Shared.Core.Models;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace JalteZa.Services
{
    public sealed class SPServiceController : ServiceControllerBase, IServiceController
    {
        public SPServiceController(TcpClientService tcpClient, ICancellationTokenService tokenService)
            : base(tcpClient, tokenService.Token)
        {
        }

        protected override async Task<ServiceStatusSummary?> GetServicesStatus()
        {
            SocketCommand<bool> command = new SocketCommand<bool>
            {
                MessageType = "GetServicesStatuses",
                Data = false,
                Sender = TcpClient.CommandSender,
            };
            string responseStr = await this.TcpClient.SendReceiveAsync(JsonSerializer.Serialize(command));
            if (!string.IsNullOrEmpty(responseStr))
                return JsonSerializer.Deserialize<ServiceStatusSummary>(responseStr);

            return null;
        }

        public override void RestartService(string serviceName)
        {
            // The restart runs on a background task. Polling is paused, the command is sent
            // without awaiting it, and after five seconds polling starts again, so the service has
            // time to come back before its status is read.
            Task task = new Task(async () =>
            {
                Poll = false;
                SocketCommand<string> command = new SocketCommand<string>
                {
                    MessageType = "RestartService",
                    Data = serviceName,
                    Sender = TcpClient.CommandSender,
                };
                _ = TcpClient.SendAsync(JsonSerializer.Serialize(command));
                await Task.Delay(5000);
                PollForStatusUpdates();
            }, CancellationToken);
            task.Start();
        }
    }
}
