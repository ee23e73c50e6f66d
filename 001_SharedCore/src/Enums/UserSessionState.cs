/*
 * Two values that tell apart having no user session from a logged-in one.
 */
namespace Shared.Core.Enums;

public enum UserSessionState
{
    NO_SESSION,
    
    LOGGED_IN
}
