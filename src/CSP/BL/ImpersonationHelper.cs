/*
 * Runs an action under another Windows account: logs on with LogonUser and impersonates the
 * account's identity until the action ends.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace CSP.BL
{
    public static class ImpersonationHelper
    {
        /// <summary>
        /// With this logon type the thread keeps its local identity and uses the given credentials
        /// only for outbound network access. A wrong password therefore shows only when a remote
        /// resource is reached.
        /// </summary>
        const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        /// <summary>
        /// Windows supports the new-credentials logon type only with this provider.
        /// </summary>
        const int LOGON32_PROVIDER_WINNT50 = 3;

        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
            int dwLogonType, int dwLogonProvider, out IntPtr phToken);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(IntPtr handle);

        public static void Impersonate(string domainName, string userName, string userPassword, Action actionToExecute)
        {
            IntPtr token;
            if (!LogonUser(userName, domainName, userPassword, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_WINNT50, out token))
            {
                // This works only because the import sets SetLastError.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                // Leaving the using blocks reverts the impersonation before the identity is
                // disposed, even if the action throws. The token handle is closed after that.
                using (WindowsIdentity identity = new WindowsIdentity(token))
                using (WindowsImpersonationContext context = identity.Impersonate())
                {
                    actionToExecute();
                }
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }
}
