/*
 * Three ordered severity levels, Low through High, for reported errors.
 */
namespace QuabeVel.Enums;

public enum EErrorSeverity
{
    Low,
    Medium,
    High
}
