/*
 * Contract converting between DateTime values and Unix time in seconds or milliseconds.
 */
using System;

namespace Shared.Core.Contracts;

public interface IUnixTime
{
    long ToSeconds();

    long ToMilliseconds();

    DateTime AddSeconds(long unixTime);

    DateTime AddMilliseconds(long unixTime);
}
