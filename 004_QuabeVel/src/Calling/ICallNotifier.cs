/*
 * Single-method contract for a call source; UdpListener implements it.
 */
namespace QuabeVel.Calling;

public interface ICallNotifier
{
    public Task Start();
}
