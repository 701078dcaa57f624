using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ObdaDor.Utils
{
    /// <summary>
    /// Runs the code inside its using block as the given Windows account.
    /// </summary>
    public class Impersonator : IDisposable
    {
        /// <summary>
        /// Type 9 uses the new credentials only for outbound network access; local access keeps the
        /// current identity. It needs provider 3.
        /// </summary>
        private const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        private const int LOGON32_PROVIDER_WINNT50 = 3;

        private readonly IntPtr token;
        private readonly WindowsImpersonationContext context;

        public Impersonator(string domain, string user, string password)
        {
            if (!LogonUser(user, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            context = WindowsIdentity.Impersonate(token);
        }

        public void Dispose()
        {
            // Undo comes before the token handle is closed.
            context.Undo();
            CloseHandle(token);
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
