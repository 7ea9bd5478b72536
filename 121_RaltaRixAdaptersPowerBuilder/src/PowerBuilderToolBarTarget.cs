/*
 * Exposes a toolbar window as a container target whose buttons are reached through a proxy of
 * IVirtualToolBar. Initialize runs the base setup, builds the object id from the inherited URI and
 * creates the proxy, throwing if the broker lacks the toolbar interface. Several members call
 * GetGroupCount only for its side effect of enumerating the groups, so the groups are configured
 * as children before the base class hands out generic events, virtual targets or matching targets.
 * Clicks and drop-down menus are addressed by button text.
 */
using System;
using RaltaRix.Adapters.Targets;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Virtual;
using System.ComponentModel;
using RaltaRix.Adapters.Windows;
using System.Collections.Generic;
using System.Collections;

namespace RaltaRix.Adapters.PowerBuilder
{
    [Designer("RaltaRix.Adapters.PowerBuilder.Design.PowerBuilderToolBarTargetDesigner,RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class PowerBuilderToolBarTarget : VirtualControlContainer, IToolBarTarget, ILogicalContainer
    {
        protected ObjectUri mObjectId;

        private IVirtualToolBar mVirtualToolBar;

        public override void Initialize(IntPtr hwnd, IVirtualBroker broker, WindowsMessageInvokeManagementService brokerInvokeManager, GenericEventsSupport childControlGenericEventsSupport = GenericEventsSupport.Standard)
        {
            base.Initialize(hwnd, broker, brokerInvokeManager, childControlGenericEventsSupport);

            mObjectId = new ObjectUri(mUri.ObjectId);

            // The last proxy argument is true only when child generic events support is None.
            mVirtualToolBar = RaltaRixIPCProxy.CreateProxy<IVirtualToolBar>(mUri, mContainerHelper.InvokeManager, true, mChildControlGenericEventsSupport == GenericEventsSupport.None);

            if (mVirtualToolBar == null)
                throw new Exception("IVirtualToolBar interface not implemented by broker");
        }

        public override void InitializeGenericEvents()
        {
            base.InitializeGenericEvents();
            //Enumerate Groups so that they get configured as children and added to the logical hierarchy
            mVirtualToolBar.GetGroupCount(ref mObjectId);
        }

        public System.Collections.IList Buttons
        {
            get
            {
                // Querying the count also enumerates the groups, and the count serves only as the
                // list's initial capacity.
                int groupsCount = mVirtualToolBar.GetGroupCount(ref mObjectId);

                List<ToolBarItemTarget> theButtons = new List<ToolBarItemTarget>(groupsCount);

                return theButtons;
            }
        }


        public void PerformClick(string buttonText)
        {
            // Buttons are addressed by their text, not by index or id.
            mVirtualToolBar.PerformClick(ref mObjectId, buttonText);
        }

        public void ShowDropDownMenu(string buttonText)
        {
            mVirtualToolBar.ShowDropDownMenu(ref mObjectId, buttonText);
        }

        public string TypeString
        {
            get
            {
                if (mBroker != null)
                {
                    var handle = new ObjectUri((ulong)((Window)this).Handle.ToInt64());

                    return mBroker.GetTypeString(ref handle);
                }
                else
                    return string.Empty;
            }
        }


        public override IList<ITarget> VirtualTargets
        {
            get
            {
                // The result is discarded; the call enumerates the groups so that the base list is
                // built after they are configured.
                mVirtualToolBar.GetGroupCount(ref mObjectId);
                return base.VirtualTargets;
            }
        }

        public override ICollection GetTargets(IControl control)
        {
            // The same enumeration runs before the base search for targets that belong to the
            // given control.
            mVirtualToolBar.GetGroupCount(ref mObjectId);
            return base.GetTargets(control);
        }
    }
}
