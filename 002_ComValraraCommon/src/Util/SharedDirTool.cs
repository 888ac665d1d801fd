/*
 * Impersonates a given user for network access to a UNC share path through Win32 LogonUser and
 * ImpersonateLoggedOnUser, and does nothing for other paths. The constructor logs on and
 * impersonates on the calling thread. With closeRightNow the token handles are closed at once;
 * otherwise Close closes them and disposes. Dispose reverts the impersonation with RevertToSelf,
 * at most once.
 */
using System;
using System.Runtime.InteropServices;

namespace Com.Valrara.Common.Util
{
    public class SharedDirTool:IDisposable
    {
        private bool m_disposed;
        public bool IsConncetShareDir = false;
        private bool closeRightNow;
        private IntPtr tokenHandle = new IntPtr(0);
        private IntPtr dupeTokenHandle = new IntPtr(0);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(
            String lpszUsername,
            String lpszDomain,
            String lpszPassword,
            int dwLogonType,
            int dwLogonProvider,
            ref IntPtr phToken);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern bool CloseHandle(IntPtr handle); 
        
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool ImpersonateLoggedOnUser(IntPtr hToken);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool RevertToSelf();

     
        public SharedDirTool(string username, string password, string path,bool closeRightNow)
        {
            this.closeRightNow = closeRightNow;
            if (path.StartsWith(@"\\"))
            {
                IsConncetShareDir = true;
                // The server name becomes the domain for LogonUser, so \\srv\share\dir gives srv.
                var domain = path.Replace(@"\\","").Split('\\')[0];
                tokenHandle = new IntPtr(0);
                dupeTokenHandle = new IntPtr(0);
                try
                {
                    // Logon type 9 yields a token whose credentials are used only for outbound
                    // network connections, while local access keeps the process identity.
                    const int LOGON32_LOGON_NEW_CREDENTIALS = 9;
                    const int LOGON32_PROVIDER_DEFAULT = 0;

                    //Call LogonUser to obtain a handle to an access token.
                    if (LogonUser(username, domain, password, LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref tokenHandle))
                    {
                        // impersonate the user 
                        if (ImpersonateLoggedOnUser(tokenHandle) == false)
                        {
                            int ret= Marshal.GetLastWin32Error();
                            // A failed logon or impersonation throws with the Win32 error code in
                            // the message. The finally block still closes the tokens when
                            // closeRightNow is set.
                            throw new Exception( "user messages: BNh "+ ret.ToString());
                        }
                    }
                    else
                    {
                        throw new Exception("user messages: " + Marshal.GetLastWin32Error().ToString());
                    }
                }
                finally
                {
                    if (closeRightNow)
                    {
                        // Closing the handle does not end the impersonation already applied to the
                        // thread; that lasts until RevertToSelf.
                        this.CloseTokens();
                    }
                }
            }
        }

        private void CloseTokens()
        {
            // Free the tokens.
            if (tokenHandle != IntPtr.Zero)
                CloseHandle(tokenHandle);
            if (dupeTokenHandle != IntPtr.Zero)
                CloseHandle(dupeTokenHandle);
        }

        public void Close()
        {
            // With closeRightNow set, or with a path that is not UNC, Close does nothing, so
            // Dispose must be called directly to revert.
            if (closeRightNow == false && IsConncetShareDir)
            {
                CloseTokens();
                Dispose();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.m_disposed)
            {
                if (IsConncetShareDir)
                {
                    // Impersonation is per thread, so this ends it only for the thread that calls
                    // Dispose.
                    RevertToSelf();
                }
                this.m_disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
    }
}
