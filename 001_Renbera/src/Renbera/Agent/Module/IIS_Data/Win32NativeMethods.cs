/*
 * Declares Win32 functions for logging a user on, copying and reverting access tokens, and closing
 * handles. SetLastError is set on the advapi32 calls, so Marshal.GetLastWin32Error gives the cause
 * when one of them fails.
 */
using System;
using System.Runtime.InteropServices;

namespace Renbera.Agent.Module.IIS_Data {

    internal class Win32NativeMethods {

        /// <summary>
        /// Returns nonzero on success and writes the new token handle into phToken. The caller owns
        /// that handle and closes it with CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError=true)]
        public static extern int LogonUser(String lpszUserName,
        String lpszDomain,
        String lpszPassword,
        int dwLogonType,
        int dwLogonProvider,
        ref IntPtr phToken);

        /// <summary>
        /// Writes a copy of hToken at the given impersonation level into hNewToken. That handle
        /// also has to be closed.
        /// </summary>
        [DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern int DuplicateToken(IntPtr hToken,
        int impersonationLevel,
        ref IntPtr hNewToken);


        [DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        public static extern bool RevertToSelf();

        [DllImport("kernel32.dll", CharSet=CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

    }
}
