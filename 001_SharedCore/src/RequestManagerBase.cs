using Shared.Core.Contracts;

namespace Shared.Core;

/// <summary>
/// First-in first-out queue shared by the poll loop and the socket threads.
/// </summary>
public class RequestManagerBase<T> : IRequestManagerBase<T>
{
    private readonly List<T> _requests = new();

    public bool HasRequestToProcess
    {
        get
        {
            lock (_requests) return _requests.Count > 0;
        }
    }

    public void AddRequest(T request)
    {
        lock (_requests) _requests.Add(request);
    }

    /// <summary>
    /// Takes the oldest request off the queue.
    /// </summary>
    public T GetNextRequest()
    {
        lock (_requests)
        {
            var request = _requests[0];
            _requests.RemoveAt(0);
            return request;
        }
    }

    public void RemoveRequest(T request)
    {
        lock (_requests) _requests.Remove(request);
    }
}
