/*
 * Holds the default lifetime, in minutes, that ErrorEmitter gives an emitted error.
 */
namespace QuabeVel.Constants;

public class Project
{
	public const int ErrorExpiryLimitMinutes = 30;
}
