/*
 * Declares the contract for a calling listener started through Start.
 */
namespace QuabeVel.Calling;

public interface ICallingListener
{
    void Start();
}
