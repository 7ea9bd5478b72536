/*
 * Exposes a Java JEditorPane as a text box target. Initialize picks the first
 * IVirtualJavaJEditorPane from the supplied virtual controls before base initialization runs.
 * Every later member forwards to that control and passes mObjectId by reference. Source reads the
 * content in one call when it is short and in chunks otherwise. Links can be clicked by index or
 * by their displayed text. PageLoaded subscribes to the remote pane on the first handler and
 * unsubscribes when the last handler leaves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Java.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.Targets;
using System.Drawing.Design;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Interop.External.Windows;
using System.Windows.Forms;
using Torrovio.Remoting;
using Torrovio.Interop;
using RaltaRix.Interop.External;
using System.Drawing;
using RaltaRix.Adapters.Virtual.VirtualTargets;

namespace RaltaRix.Adapters.Java.Targets
{
    [Designer("RaltaRix.Adapters.Java.Design.JavaJEditorPaneDesigner,RaltaRix.Adapters.Java.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [ToolboxBitmap(typeof(System.Windows.Forms.TextBox))]
    public class JavaJEditorPaneTarget : VirtualTextBox, IJavaJEditorPaneTarget
    {
        protected static readonly object PageLoadedEvent = new object();

        /// <summary>
        /// The remote pane that all members call; it is set once in Initialize.
        /// </summary>
        protected IVirtualJavaJEditorPane mJEditorPane;

        /// <summary>
        /// The largest string read in one call, and the chunk size used by Source.
        /// </summary>
        const int MAX_STRING_LENGTH = 100000;

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            foreach (object iv in virtualControls)
            {
                if (iv is IVirtualJavaJEditorPane)
                {
                    mJEditorPane = (IVirtualJavaJEditorPane)iv;
                    break;
                }
            }
            if (mJEditorPane == null)
            {
                // Thrown before base initialization, so a target without a pane is never
                // initialized.
                throw new Exception("JEditorPane control not found");
            }
            base.Initialize(uri, virtualControls, container);
        }

        [Browsable(true), Description("The full source of the JEditorPane, usually in html.")]
        public string Source
        {
            get
            {
                String source = "";
                int length = SourceLength();
                // Maximum string property length is 100,000, multiple u16strings may require multiple getSourceIndex invocations due to 100,000 character max, so loop
                if (length <= MAX_STRING_LENGTH)
                {
                    // A length of exactly 100,000 still takes this single call.
                    return mJEditorPane.GetSource(ref mObjectId);
                }
                else
                {
                    // For a length of 250,000, chunks are read at offsets 0, 100,000 and 200,000.
                    // At an exact multiple, such as 200,000, a call is also made at offset
                    // 200,000.
                    for (int i = 0; i <= length; i += MAX_STRING_LENGTH)
                    {
                        source += mJEditorPane.GetSourceIndex(ref mObjectId, i, MAX_STRING_LENGTH);
                    }
                    return source;
                }
            }
        }

        public int SourceLength()
        {
            return mJEditorPane.GetSourceLength(ref mObjectId);
        }

        [Browsable(true), Description("List of links, each entry is the text displayed for that link.")]
        public string[] Links
        {
            get
            {
                return mJEditorPane.GetLinks(ref mObjectId);
            }
        }

        public void ClickLink(int index)
        {
            mJEditorPane.ClickLinkIndex(ref mObjectId, index);
        }

        public void ClickLink(string text)
        {
            // The link list is fetched fresh, and the first exact, case-sensitive match wins. With
            // duplicate texts, the lowest index is clicked.
            string[] links = Links;
            int index = -1;
            for (int i = 0; i < links.Length; i++)
            {
                if (links[i].Equals(text))
                {
                    index = i;
                    break;
                }
            }
            if (index < 0)
                throw new Exception("Link with text [<" + text + ">] not found");
            else
                ClickLink(index);
        }

        public void PerformClick(int linkIndex)
        {
            // Uses the remote PerformClickLinkIndex call, which is separate from the
            // ClickLinkIndex call that ClickLink uses.
            mJEditorPane.PerformClickLinkIndex(ref mObjectId, linkIndex);
        }

        public event EventHandler PageLoaded
        {
            add
            {
                AddEventHandler(PageLoadedEvent, value);
                // Only the first handler subscribes to the remote pane. SubscribedEvents records
                // that this was done.
                if (SubscribedEvents.Contains(PageLoadedEvent) == false)
                {
                    mJEditorPane.PageLoaded += new VirtualEventDelegate(PageLoadedEventHandler);
                    SubscribedEvents.Add(PageLoadedEvent);
                }
            }
            remove
            {
                RemoveEventHandler(PageLoadedEvent, value);
                // Only when the last handler has gone is the remote subscription dropped. While
                // the container is being destroyed, the remote call is skipped but the bookkeeping
                // is still cleared.
                if (!IsEventHandlerRegister(PageLoadedEvent) && SubscribedEvents.Contains(PageLoadedEvent) == true)
                {
                    if (!mVirtualControlContainer.IsDestroying)
                    {
                        mJEditorPane.PageLoaded -= new VirtualEventDelegate(PageLoadedEventHandler);
                    }
                    SubscribedEvents.Remove(PageLoadedEvent);
                }
            }
        }
        private bool PageLoadedEventHandler()
        {
            FireEvent(PageLoadedEvent, EventArgs.Empty);
            // Always returns false to the remote side after raising the event.
            return false;
        }
    }
}
