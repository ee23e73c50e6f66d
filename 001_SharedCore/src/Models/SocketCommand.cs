namespace Shared.Core.Models;

/// <summary>
/// A message between services and the manager window; MessageType is one of SocketMessageTypes.
/// </summary>
public class SocketCommand<T>
{
    public string MessageType { get; set; } = string.Empty;

    public T Data { get; set; } = default!;

    public SocketCommandSender Sender { get; set; } = new();

    public bool ResponseRequired { get; set; }
}

public class SocketCommandSender
{
    public string IP { get; set; } = string.Empty;

    public int Port { get; set; }

    public string MachineName { get; set; } = string.Empty;
}
