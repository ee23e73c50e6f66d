/*
 * Wraps one cancellation source, so every holder shares one token and one cancel.
 */
using Shared.Core.Contracts;

namespace Shared.Core;

public class CancellationTokenService : ICancellationTokenService
{
    private readonly CancellationTokenSource _source = new();

    public CancellationToken Token => _source.Token;

    public void Cancel() => _source.Cancel();
}
