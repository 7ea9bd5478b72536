/*
 * Declares COM message-filter codes whose explicit values match the SERVERCALL and PENDINGMSG
 * constants, so they must not be renumbered.
 */
using System.Windows.Forms;
using RaltaRix.Automation;
using Torrovio.Interop;

namespace RaltaRix.Adapters.Windows
{
    internal enum ServerCall
    {
        ISHANDLED = 0,
        REJECTED = 1,
        RETRYLATER = 2
    }

    internal enum PendingMsg
    {
        CANCELCALL = 0,
        WAITNOPROCESS = 1,
        WAITDEFPROCESS = 2
    }

    
}
