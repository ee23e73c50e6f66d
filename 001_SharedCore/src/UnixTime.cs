/*
 * Gives the current UTC time as Unix seconds or milliseconds, and turns such counts back into UTC
 * DateTime values counted from 1970.
 */
using Shared.Core.Contracts;

namespace Shared.Core;

public class UnixTime : IUnixTime
{
    private static readonly DateTime Epoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public long ToSeconds() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    public long ToMilliseconds() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public DateTime AddSeconds(long unixTime) => Epoch.AddSeconds(unixTime);

    public DateTime AddMilliseconds(long unixTime) => Epoch.AddMilliseconds(unixTime);
}
