/*
 * Contract for holding pending requests of type T; fetching and removing are separate calls.
 */
namespace Shared.Core.Contracts;

public interface IRequestManagerBase<T>
{
    bool HasRequestToProcess { get; }

    void AddRequest(T request);

    T GetNextRequest();

    void RemoveRequest(T request);
}
