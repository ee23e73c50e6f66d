/*
 * Exposes one shared cancellation token together with the call that cancels it.
 */
using System.Threading;

namespace Shared.Core.Contracts;

public interface ICancellationTokenService
{
    CancellationToken Token { get; }

    void Cancel();
}
