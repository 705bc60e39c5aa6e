/*
 * Reports whether the current Windows identity is in the built-in Administrators role, disposing
 * the identity afterwards.
 */
using System.Security.Principal;

public class HelperTools
{
    public static bool IsAdministrator()
    {
        using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
        {
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
