/*
 * Exposes a tab strip window as a target whose tab list and selection are read and set through a
 * proxy of IVirtualTabStrip. Initialize runs the base setup, builds the object id from the
 * inherited URI and creates the proxy. Every later member passes that object id to the proxy, so
 * Initialize must complete first. A broker that does not provide the tab-strip interface makes
 * Initialize throw.
 */
using System;
using RaltaRix.Adapters.Targets;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Virtual;
using System.ComponentModel;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.PowerBuilder
{
    [Designer("RaltaRix.Adapters.Windows.Design.TabStripDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class PowerBuilderTabControlTarget : VirtualControlContainer, ITabStripTarget
    {
        private IVirtualTabStrip mVirtualTabStrip;

        protected ObjectUri mObjectId;

        public override void Initialize(IntPtr hwnd, IVirtualBroker broker, WindowsMessageInvokeManagementService brokerInvokeManager, GenericEventsSupport childControlGenericEventsSupport = GenericEventsSupport.Standard)
        {
            // The steps after this read the inherited mUri and mContainerHelper, so the base call
            // comes first.
            base.Initialize(hwnd, broker, brokerInvokeManager, childControlGenericEventsSupport);

            // Built once from the URI's object id and passed by reference to each proxy call.
            mObjectId = new ObjectUri(mUri.ObjectId);

            mVirtualTabStrip = RaltaRixIPCProxy.CreateProxy<IVirtualTabStrip>(mUri, mContainerHelper.InvokeManager, true, false);

            if (mVirtualTabStrip == null)
                throw new Exception("Virtual tab control interface not implemented by broker");
        }

        public string TypeString
        {
            get
            {
                if (mBroker != null)
                {
                    // The window handle is widened to an unsigned 64-bit value to form the id that
                    // the broker's type lookup takes. Without a broker the type string is empty.
                    var handle = new ObjectUri((ulong)((Window)this).Handle.ToInt64());
                    return mBroker.GetTypeString(ref handle);
                }
                else
                    return string.Empty;
            }
        }

        public string[] Tabs => mVirtualTabStrip.GetTabs(ref mObjectId);

        public int SelectedIndex
        {
            get => mVirtualTabStrip.GetSelectedIndex(ref mObjectId);
            // The new index goes straight to the proxy, and no range check happens here.
            set => mVirtualTabStrip.SetSelectedIndex(ref mObjectId, value);
        }

        public event EventHandler SelectedIndexChanged = null;
    }
}
