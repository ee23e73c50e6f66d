/*
 * Declares authorisation that accepts credentials of any type and returns a string.
 */
namespace JalteZa.Contracts
{
    public interface IActivatorService
    {
        string Authorise(object credentials);
    }
}
