/*
 * Toolbar target that clicks buttons and opens their drop-down menus by button text through an
 * IVirtualToolBar proxy. InitializeVirtual must run before PerformClick or ShowDropDownMenu,
 * because it creates the proxy and the object id those calls pass by ref. Updated handlers are
 * only stored in the base Events list. SubscribedEvents mirrors the other virtual targets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.TypeManagement;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Facets.Targets
{
    [Designer("RaltaRix.Adapters.Facets.Design.WfToolBarDesigner,RaltaRix.Adapters.Facets.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class ToolBarWfTarget : VirtualControlContainer, IToolBarTarget, ILogicalContainer
    {
        private readonly List<object> mSubscribedEvents = new List<object>();

        protected ObjectUri mObjectId;
        private IVirtualToolBar mVirtualToolBar;

        protected List<ITarget> mTargets = new List<ITarget>();

        [MemberVisibility(MemberVisibilityLevel.FacetsSystem)]
        public void InitializeVirtual()
        {
            // The object id comes from the URI and is reused by every proxy call.
            mObjectId = new ObjectUri(mUri.ObjectId);
            // The last argument is true only when child controls support no generic events.
            mVirtualToolBar = RaltaRixIPCProxy.CreateProxy<IVirtualToolBar>(mUri, mContainerHelper.InvokeManager, true, mChildControlGenericEventsSupport == GenericEventsSupport.None);
            // Initialization throws instead of leaving the proxy null.
            if (mVirtualToolBar == null)
            {
                throw new Exception("IVirtualToolBar interface not implemented by broker");
            }
        }

        /// <summary>
        /// Compiled only in DEBUG builds, and builds a detail string such as " ( a, b )" from the
        /// arguments.
        /// </summary>
        [Conditional("DEBUG")]
        protected void LogEvent(string eventName, params object[] details)
        {
            var componentName = string.Empty;
            if (Control != null)
            {
                componentName = Control.Site.Name;
            }

            var text = string.Empty;
            if ((details != null) && (details.Length > 0))
            {
                text = " (";
                for (var i = 0; i < details.Length; i++)
                {
                    if (i > 0)
                    {
                        text += ",";
                    }

                    text = text + " " + details[i];
                }

                text += " )";
            }
        }

        protected static readonly object UpdatedEvent = new object();

        public event EventHandler Updated
        {
            add { Events.AddHandler(UpdatedEvent, value); }
            remove { Events.RemoveHandler(UpdatedEvent, value); }
        }

        protected List<object> SubscribedEvents
        {
            get
            {
                return mSubscribedEvents;
            }
        }

        public IList Buttons
        {
            // Always returns null.
            get { return null; }
        }

        public void PerformClick(string buttonText)
        {
            // Buttons are identified by their text, not by index.
            mVirtualToolBar.PerformClick(ref mObjectId, buttonText);
        }

        public void ShowDropDownMenu(string buttonText)
        {
            mVirtualToolBar.ShowDropDownMenu(ref mObjectId, buttonText);
        }
    }
}
