/*
 * Reports whether the current Windows user holds the built-in Administrators role, returning false
 * if the identity lookup fails.
 */
using System.Security.Principal;

namespace JalteZa;

public static class PrivilegeDetection
{
    public static bool HasAdminPrivileges()
    {
        try
        {
            using WindowsIdentity identity = WindowsIdentity.GetCurrent();
            return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch
        {
            return false;
        }
    }
}
