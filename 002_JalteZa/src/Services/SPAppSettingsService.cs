/*
 * Applies settings by messaging rather than on disk. SetSettings wraps them in a
 * SetQuabeVelSettings socket command stamped with the client's sender identity and sends it as
 * JSON over the shared TCP client.
 */
using Shared.Core.Contracts;
using Shared.Core.Models;
using System.Text.Json;

namespace JalteZa.Services
{
    public class SPAppSettingsService : AppSettingsServiceBase
    {
        private readonly TcpClientService _tcpClient;
        public SPAppSettingsService(IFileWorker fileWorker, ICancellationTokenService cancellationTokenService, TcpClientService tcpClient)
            : base(fileWorker, cancellationTokenService)
        {
            _tcpClient = tcpClient;
        }

        public override void SetSettings(QuabeVelSettings settings)
        {
            SocketCommand<QuabeVelSettings> command = new SocketCommand<QuabeVelSettings>
            {
                MessageType = "SetQuabeVelSettings",
                Data = settings,
                Sender = _tcpClient.CommandSender,
            };
            // The send task is discarded. The method returns before delivery, and a send failure
            // is not observed here.
            _ = this._tcpClient.SendAsync(JsonSerializer.Serialize(command));
        }
    }
}
