/*
 * Declares the single COM-callable entry point through which callers ask whether a user holds a
 * permission on a directory object.
 */
using System.DirectoryServices;
using System.Runtime.InteropServices;
using System.DirectoryServices.AccountManagement;

namespace AdsiPermissionTests
{
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPermissionTest
    {
        PermissionResult ProcessPermissionsForUser(string userName, string lDapPathToTest);
    }
}
