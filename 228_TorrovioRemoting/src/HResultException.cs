/*
 * Carries a failing HRESULT together with the routine that returned it. It builds a readable
 * Message on demand from the HRESULT and the base exception's description and routine fields.
 */
using System;
using System.Runtime.InteropServices;

namespace Torrovio.Remoting
{
    /// <summary>
    /// Exception corresponding to HRESULT returned by COMpiled.
    /// </summary>
    internal class HResultException : UnmanagedInvokeException
    {
        private int mHResult;

        public HResultException(int hresult, string description, string failingRoutine)
            : base(description, failingRoutine)
        {
            mHResult = hresult;
        }

        public override string Message
        {
            get
            {
                // The HRESULT is mapped to a framework exception each time Message is read; the
                // mapped exception is never stored.
                Exception unmanagedException = Marshal.GetExceptionForHR(mHResult);
                string addlInfo = "(none)";
                if (!string.IsNullOrEmpty(mDescription))
                {
                    addlInfo = mDescription;
                }

                // A plain COMException means the framework has no specific type for this code, so
                // its generic text is left out. Any other mapped type adds its message in
                // parentheses. {0:X8} prints the code as eight hex digits, so -1 shows as
                // FFFFFFFF.
                if (unmanagedException is System.Runtime.InteropServices.COMException)
                {
                    // When we do not have a regular exception object for HRESULT (unusual case)
                    return string.Format("An HRESULT of {0:X8} was returned.  The routine returning the HRESULT was {1}.  Additional information: {2}",
                        mHResult, mFailingRoutine, addlInfo);
                }
                else
                {
                    // This case represent how we would normally get the HRESULT.
                    return string.Format("An HRESULT of {0:X8} was returned ({1}).  The routine returning the HRESULT was {2}.  Additional information: {3}",
                        mHResult, unmanagedException.Message, mFailingRoutine, addlInfo);
                }
            }
        }
    }
}
