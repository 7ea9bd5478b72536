using System;
using System.ComponentModel;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Targets;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using System.Drawing;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.RaltaRix.Services;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    ///<summary>
    /// This target represents a tabstrip virtual object.
    ///</summary>
    ///<!--IPC:True-->
    [System.Drawing.ToolboxBitmap(typeof(System.Windows.Forms.TabControl))]
    [Designer("RaltaRix.Adapters.Virtual.Design.VirtualTabStripDesigner,RaltaRix.Adapters.Virtual.Design",
         "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")] 
    public class VirtualTabStrip : VirtualControl, ITabStripTarget
    {
        private RaltaRix.Virtual.Interfaces.IVirtualTabStrip mVirtualTabStrip;

        public override void Initialize(Torrovio.Remoting.IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mVirtualTabStrip = (RaltaRix.Virtual.Interfaces.IVirtualTabStrip)GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }

        public override string Value
        {
            get
            {
                var selectedIndex = SelectedIndex;
                if (selectedIndex < 0)
                    return string.Empty;

                return Tabs[selectedIndex];
            }
        }

        #region ITabStripTarget Members

		/// <summary>
		/// Gets the index of the currently selected tab in this control.
		/// </summary>
		[Description("Gets the index of the currently selected tab in this control.")]
		public virtual int SelectedIndex
		{
			get 
            {
                int nSelect;
                nSelect = mVirtualTabStrip.GetSelectedIndex( ref mObjectId);
                return nSelect;
            }
			set 
            {
                if ((value < 0) ||
                  (value >= Tabs.Length))
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                mVirtualTabStrip.SetSelectedIndex( ref mObjectId, value);
            }
		}

        /// <summary>
        /// Gets a list of the tab names contained in this control.
        /// </summary>
        [Description("Gets a list of the tab names contained in this control.")]
        public string[] Tabs
        {
            get
            {
                string[] tabs;
                tabs = mVirtualTabStrip.GetTabs( ref mObjectId);
                return tabs;
            }
        }

        #endregion        

		#region Event handling
		
		///<summary>
		/// OnSelectedIndexChanged event handler.
		///</summary>
		[Description("Occurs when the SelectedIndex property is changed.")]
		public event EventHandler SelectedIndexChanged
		{
            add
            {
                // if this is a first time subscription to this event, subscribe
                AddEventHandler(SelectedIndexChangedEvent, value);
                if (!SubscribedEvents.Contains(SelectedIndexChangedEvent))
                {
                    mVirtualTabStrip.SelectedIndexChanged +=
                        new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(SelectedIndexChangedEventHandler);
                    SubscribedEvents.Add(SelectedIndexChangedEvent);
                }
            }
            remove
            {
                // Remove the Handler
                RemoveEventHandler(SelectedIndexChangedEvent, value);

                // Remove delagate wrapper only if there is no more delegates exists
                if (!IsEventHandlerRegister(SelectedIndexChangedEvent) && SubscribedEvents.Contains(SelectedIndexChangedEvent))
                {
                    if (!mVirtualControlContainer.IsDestroying)
                        mVirtualTabStrip.SelectedIndexChanged -=
                            new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(SelectedIndexChangedEventHandler);
                    SubscribedEvents.Remove(SelectedIndexChangedEvent);
                }
            }
        }

		#endregion

        public override void AddControlMetadata(ControlModel controlModel)
        {
            if (controlModel == null) throw new ArgumentNullException(nameof(controlModel));
            base.AddControlMetadata(controlModel);
            var tabs = Tabs;
            controlModel.Metadata["Count"] = tabs.Length;
            controlModel.Metadata["Tabs"] = tabs;
            controlModel.Metadata["SelectedIndex"] = SelectedIndex;
        }

        #region Managed event handling

        /// <summary>
        /// Key used to store and retrieve events managed by event handler.
        /// </summary>
        protected static readonly object SelectedIndexChangedEvent = new object();

        /// <summary>
        /// Function mapped to Vx OnSelectedIndexChanged event.
        /// </summary>
        private bool SelectedIndexChangedEventHandler()
        {
            // Fire the event
            FireEvent(SelectedIndexChangedEvent, EventArgs.Empty);

            // Don't Walk Away - returning false(0), default value, keeps the virtual event propgate. 
            return false;
        }

        #endregion
    }

    ///<summary>
    /// This target represents an extended virtual tabstrip.
    ///</summary>
    ///<!--IPC:True-->
    [System.ComponentModel.Designer("RaltaRix.Adapters.Virtual.Design.VirtualTabStripDesigner,RaltaRix.Adapters.Virtual.Design",
         "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")] 
    public class VirtualTabStripEx : VirtualTabStrip, ITabStripExTarget
    {
        private RaltaRix.Virtual.Interfaces.IVirtualTabStripEx mVirtualTabStripEx;

        public override void Initialize(Torrovio.Remoting.IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mVirtualTabStripEx = (RaltaRix.Virtual.Interfaces.IVirtualTabStripEx)GetIVirtualControl(virtualControls);
            base.Initialize(uri, virtualControls, container);
        }

        public bool TabContainsIcon(int tabIndex)
        {
            return mVirtualTabStripEx.TabContainsIcon( ref mObjectId, tabIndex);
        }

        public bool CloseTab(int tabIndex)
        {
            return mVirtualTabStripEx.CloseTab( ref mObjectId, tabIndex);
        }
    }
}
