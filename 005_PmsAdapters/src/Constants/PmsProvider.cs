/*
 * Holds the names of the three practice management providers and checks whether a given name is
 * one of them by exact, case-sensitive match.
 */
using System.Linq;

namespace PmsAdapters.Constants;

public static class PmsProvider
{
    public const string EmisWeb = "EmisWeb";
    public const string SystmOne = "SystmOne";
    public const string VisionAeros = "VisionAeros";

    public static bool IsPmsProvider(string provider)
    {
        return new[]
            {
                EmisWeb,
                SystmOne,
                VisionAeros,
            }
            .Contains(provider);
    }
}
