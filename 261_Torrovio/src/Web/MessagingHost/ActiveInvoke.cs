/*
 * Pairs one outgoing invoke message with its awaited reply; a waiting thread blocks in
 * WaitForReply until another thread assigns Reply.
 */
using Torrovio.Web.MessagingHost.Messaging;
using System.Threading;

namespace Torrovio.Web.MessagingHost
{
    /// <summary>
    /// Represents a pending InvokeMethodMessage that was sent from the dialer for which we are awaiting
    /// an InvokeMethodReply from the browser.
    /// </summary>
    internal class ActiveInvoke
    {
        private InvokeMethodReply mReply;
        private readonly InvokeMethodMessage mInvoke;
        private readonly ManualResetEvent mReplyReceived = new ManualResetEvent(false);

        public ActiveInvoke(InvokeMethodMessage invoke)
        {
            mInvoke = invoke;
        }

        /// <summary>
        /// The reply is stored before the event is set, so a woken waiter reads it; the
        /// manual-reset event stays signalled afterward.
        /// </summary>
        public InvokeMethodReply Reply { get => mReply; set { mReply = value; mReplyReceived.Set(); } }
        public InvokeMethodMessage Invoke { get => mInvoke; }

        public bool WaitForReply(int timeout)
        {
            return mReplyReceived.WaitOne(timeout);
        }
    }
}
