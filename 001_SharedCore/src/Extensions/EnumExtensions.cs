using System.Reflection;

namespace Shared.Core.Extensions;

/// <summary>
/// The text an enum member stands for, such as a request word or an error summary.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class DisplayNameAttribute(string displayName) : Attribute
{
    public string DisplayName { get; } = displayName;
}

public static class EnumExtensions
{
    /// <summary>
    /// The member's DisplayName, or its name when it has none.
    /// </summary>
    public static string GetDisplayValue(this Enum value)
    {
        var name = value.ToString();
        return value.GetType().GetField(name)?.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? name;
    }
}
