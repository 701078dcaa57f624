/*
 * Declares Windows API entry points for logging on a user, duplicating an access token, ending
 * impersonation and closing a handle.
 */
namespace Renbera.Agent.Module.IIS_Data
{
    using System;
    using System.Security.Principal;
    using System.Runtime.ConstrainedExecution;
    using System.Runtime.InteropServices;

    internal class Win32NativeMethods
    {

        /// <summary>
        /// Returns nonzero on success and places the new token in phToken; SetLastError lets the
        /// caller read the failure code with Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern int LogonUser(string lpszUserName, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);


        [DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public extern static int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);


        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();


        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public extern static bool CloseHandle(IntPtr handle);



    }
}
