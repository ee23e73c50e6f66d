// Stand-in for Windows' System.Diagnostics.PerformanceCounter, compiled into QuabeVel only off
// Windows. It serves the one counter the service reads, "System"/"System Up Time", from /proc/uptime.
using System.Globalization;

namespace System.Diagnostics;

public sealed class PerformanceCounter : IDisposable
{
    private readonly string _categoryName;
    private readonly string _counterName;

    public PerformanceCounter(string categoryName, string counterName)
    {
        _categoryName = categoryName;
        _counterName = counterName;
    }

    public float NextValue()
    {
        if (_categoryName != "System" || _counterName != "System Up Time")
        {
            throw new InvalidOperationException($"Counter {_categoryName}/{_counterName} is not served here.");
        }
        return float.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture);
    }

    public void Dispose()
    {
    }
}
