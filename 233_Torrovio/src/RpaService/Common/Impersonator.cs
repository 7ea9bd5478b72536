/*
 * Runs code under another Windows account: the constructor logs the user on interactively,
 * duplicates the token at impersonation level and impersonates it on the current thread, and
 * Dispose undoes the impersonation. Wrapping an instance in a using block restores the previous
 * identity when the block ends. Any failed step throws, and both raw token handles are always
 * closed.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Principal;

namespace Torrovio.RpaService.Common
{
    public class Impersonator : IDisposable
    {
        /// <summary>
        /// Impersonation context from the constructor; Dispose calls Undo on it only when it is
        /// set.
        /// </summary>
        private WindowsImpersonationContext mContext;

        public Impersonator(string userName, string domainName, SecureString password)
        {
            ImpersonateValidUser(userName, domainName, password);
        }

        public void Dispose()
        {
            UndoImpersonation();
        }

        private void ImpersonateValidUser(string userName, string domain, SecureString password)
        {
            WindowsIdentity tempWindowsIdentity = null;
            IntPtr tokenDuplicate = IntPtr.Zero;
            IntPtr handle = IntPtr.Zero;

            try
            {
                // Drops any impersonation already active on this thread, so the logon runs under
                // the process identity.
                if (!InteropHelper.Advapi32.RevertToSelf())
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                // The password goes to LogonUser as a plain string; a zero return means failure,
                // and the Win32 error code is put into the exception.
                if (InteropHelper.Advapi32.LogonUser(userName, domain, password.ToStringExtension(),
                  InteropHelper.Advapi32.LOGON32_LOGON_INTERACTIVE, InteropHelper.Advapi32.LOGON32_PROVIDER_DEFAULT, ref handle) == 0)
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                // WindowsIdentity needs a token at impersonation level, so the logon token is
                // duplicated at SecurityImpersonation.
                if (!InteropHelper.Advapi32.DuplicateToken(handle, InteropHelper.Advapi32.SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, out tokenDuplicate))
                {
                    throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error());
                }

                // WindowsIdentity keeps its own copy of the token, which is why both raw handles
                // can be closed in the finally block.
                tempWindowsIdentity = new WindowsIdentity(tokenDuplicate);
                mContext = tempWindowsIdentity.Impersonate();

                if (mContext == null)
                {
                    throw new ApplicationException("Failed to impersonate, Windows Impersonation Context is null.");
                }
            }
            finally
            {
                if (handle != IntPtr.Zero) 
                    InteropHelper.Kernel32.CloseHandle(handle);

                if (tokenDuplicate != IntPtr.Zero)
                    InteropHelper.Kernel32.CloseHandle(tokenDuplicate);
            }
        }

        /// <summary>
        /// Undo restores the identity the thread had before Impersonate, which is the process
        /// identity because of the earlier RevertToSelf.
        /// </summary>
        private void UndoImpersonation()
        {
            if (mContext != null)
            {
                mContext.Undo();
            }
        }
    }
}
