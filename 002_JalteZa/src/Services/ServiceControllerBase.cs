/*
 * Base for the service controllers. It keeps the TCP client, the cancellation token and a Poll
 * flag, and starts a status polling loop from its constructor. The loop asks the subclass's
 * GetServicesStatus for a summary every two seconds and raises ServicesStatusUpdated for each
 * non-null one. The loop ends on cancellation, when Poll becomes false, or on an
 * InvalidOperationException. Subclasses start it again through PollForStatusUpdates.
 */
using Shared.Core.Models;
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace JalteZa.Services
{
    public abstract class ServiceControllerBase : Shared.Core.ServiceController
    {
        protected readonly CancellationToken CancellationToken;
        protected readonly TcpClientService TcpClient;
        protected bool Poll = true;

        public ServiceControllerBase(TcpClientService tcpClient, CancellationToken cancellationToken)
        {
            this.TcpClient = tcpClient;
            this.CancellationToken = cancellationToken;
            this.PollForStatusUpdates();
        }

        protected abstract Task<ServiceStatusSummary> GetServicesStatus();

        public void PollForStatusUpdates()
        {
            // A loop stopped by setting Poll false is started again here, so polling is turned on.
            Poll = true;
            Task pollingTask = new Task(async () =>
            {
                // Poll is read on every pass. Because the flag is shared, setting it false stops
                // every running loop at its next check.
                while (!this.CancellationToken.IsCancellationRequested && Poll)
                {
                    try
                    {
                        ServiceStatusSummary? statusSummary = await this.GetServicesStatus();
                        if (statusSummary != null)
                            OnServicesStatusUpdated(statusSummary);
                    }
                    catch (InvalidOperationException ex)
                    {
                        // This error stops polling until PollForStatusUpdates is called again.
                        Poll = false;
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Other errors retry at once, because continue skips the two-second delay.
                        continue;
                    }
                    await Task.Delay(2000);
                }
            }, this.CancellationToken);
            pollingTask.Start();
        }

        public async Task<MivabexService[]> GetConnectedServices()
        {
            SocketCommand<bool> command = new SocketCommand<bool>
            {
                MessageType = "GetConnectedServices",
                Data = false,
                Sender = TcpClient.CommandSender,
            };
            string responseStr = await TcpClient.SendReceiveAsync(JsonSerializer.Serialize(command));
            // A missing reply gives an empty array rather than null, and so does a reply whose
            // Data is null.
            if (string.IsNullOrEmpty(responseStr))
                return new MivabexService[] { };

            SocketCommand<MivabexService[]>? response = JsonSerializer.Deserialize<SocketCommand<MivabexService[]>>(responseStr);
            return response?.Data ?? new MivabexService[] { };
        }

        public event EventHandler<ServiceStatusSummary>? ServicesStatusUpdated;
        private void OnServicesStatusUpdated(ServiceStatusSummary statusSummary) => ServicesStatusUpdated?.Invoke(this, statusSummary);
    }
}
