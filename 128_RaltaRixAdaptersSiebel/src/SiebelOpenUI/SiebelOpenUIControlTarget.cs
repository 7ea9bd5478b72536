/*
 * Target for a single Siebel OpenUI control. It exposes the control's value, dirty, focus, format,
 * read-only and length state, plus popup and scroll commands, by forwarding each call to the
 * virtual interface together with the control's object URI. Initialize must run first, because it
 * stores the control type and owning view. Four cancelable events share one pattern: the first
 * added handler hooks a single relay to the virtual interface, and removing the last handler
 * unhooks it. The relay fires the local event and returns whether a handler cancelled.
 */
using System;
using RaltaRix.Adapters.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Web;
using Torrovio.Exceptions;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.Remoting;
using System.ComponentModel;


namespace RaltaRix.Adapters.Siebel.SiebelOpenUI
{
    [Designer("RaltaRix.Adapters.Siebel.Design.SiebelOpenUIControlDesigner,RaltaRix.Adapters.Siebel.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SiebelOpenUIControlTarget : SiebelOpenUIHtmlTarget<IVirtualSiebelControl>, ISiebelControlElement, ISiebelControl
    {
        /// <summary>
        /// Stores the control type and view, which have no other setter, then passes the remaining
        /// arguments to base initialization.
        /// </summary>
        public virtual void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServerVirtualContainer server, HtmlBrowser browser, HtmlDocument document, object nativeObject, IpcUri uri, SiebelControlType controlType, SiebelOpenUIViewTarget view)
        {
            mControlType = controlType;
            mView = view;
            base.Initialize(adapter, process, server, browser, document, nativeObject, uri);
        }

        #region Events nested ControlFocusing, ControlLosingFocus, ControlPopupDisplaying, and ControlListBoxSelect classes.

        /// <summary>
        /// Key for this event's handler list, and also the entry in SubscribedEvents that records
        /// the relay is hooked to the virtual interface.
        /// </summary>
        protected static readonly object ControlFocusingEvent = new object();
        public event CancelEventHandler ControlFocusing
        {
            add
            {
                AddEventHandler(ControlFocusingEvent, value);
                // The SubscribedEvents check hooks the relay only once, however many handlers are
                // added.
                if (!SubscribedEvents.Contains(ControlFocusingEvent))
                {
                    mVirtualInterface.ControlFocusing += new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(ControlFocusingEventHandler);
                    SubscribedEvents.Add(ControlFocusingEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ControlFocusingEvent, value);
                // Unhooks only when no local handler remains and the relay is recorded as hooked.
                if (!IsEventHandlerRegister(ControlFocusingEvent) && SubscribedEvents.Contains(ControlFocusingEvent))
                {
                    // Skips the remote unhook while the container is being destroyed, but still
                    // clears the record, so a later add hooks the relay again.
                    if (!mContainer.IsDestroying)
                        mVirtualInterface.ControlFocusing -= new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(ControlFocusingEventHandler);
                    SubscribedEvents.Remove(ControlFocusingEvent);
                }
            }
        }


        /// <summary>
        /// Same add and remove pattern as ControlFocusing, keyed by this object.
        /// </summary>
        protected static readonly object ControlLosingFocusEvent = new object();
        public event CancelEventHandler ControlLosingFocus
        {
            add
            {
                AddEventHandler(ControlLosingFocusEvent, value);
                if (!SubscribedEvents.Contains(ControlLosingFocusEvent))
                {
                    mVirtualInterface.ControlLosingFocus += new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(ControlLosingFocusEventHandler);
                    SubscribedEvents.Add(ControlLosingFocusEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ControlLosingFocusEvent, value);
                if (!IsEventHandlerRegister(ControlLosingFocusEvent) && SubscribedEvents.Contains(ControlLosingFocusEvent))
                {
                    if (!mContainer.IsDestroying)
                        mVirtualInterface.ControlLosingFocus -= new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(ControlLosingFocusEventHandler);
                    SubscribedEvents.Remove(ControlLosingFocusEvent);
                }
            }
        }


        /// <summary>
        /// Same add and remove pattern as ControlFocusing, keyed by this object.
        /// </summary>
        protected static readonly object ControlPopupDisplayingEvent = new object();
        public event CancelEventHandler ControlPopupDisplaying
        {
            add
            {
                AddEventHandler(ControlPopupDisplayingEvent, value);
                if (!SubscribedEvents.Contains(ControlPopupDisplayingEvent))
                {
                    mVirtualInterface.ControlPopupDisplaying += new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(ControlPopupDisplayingEventHandler);
                    SubscribedEvents.Add(ControlPopupDisplayingEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ControlPopupDisplayingEvent, value);
                if (!IsEventHandlerRegister(ControlPopupDisplayingEvent) && SubscribedEvents.Contains(ControlPopupDisplayingEvent))
                {
                    if (!mContainer.IsDestroying)
                        mVirtualInterface.ControlPopupDisplaying -= new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(ControlPopupDisplayingEventHandler);
                    SubscribedEvents.Remove(ControlPopupDisplayingEvent);
                }
            }
        }

        /// <summary>
        /// Same add and remove pattern as ControlFocusing, keyed by this object.
        /// </summary>
        protected static readonly object ControlListBoxSelectEvent = new object();
        public event CancelEventHandler ControlListBoxSelect
        {
            add
            {
                AddEventHandler(ControlListBoxSelectEvent, value);
                if (!SubscribedEvents.Contains(ControlListBoxSelectEvent))
                {
                    mVirtualInterface.ControlListBoxSelect += new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(ControlListBoxSelectEventHandler);
                    SubscribedEvents.Add(ControlListBoxSelectEvent);
                }
            }
            remove
            {
                RemoveEventHandler(ControlListBoxSelectEvent, value);
                if (!IsEventHandlerRegister(ControlListBoxSelectEvent) && SubscribedEvents.Contains(ControlListBoxSelectEvent))
                {
                    if (!mContainer.IsDestroying)
                        mVirtualInterface.ControlListBoxSelect -= new RaltaRix.Virtual.Interfaces.VirtualEventDelegate(ControlListBoxSelectEventHandler);
                    SubscribedEvents.Remove(ControlListBoxSelectEvent);
                }
            }
        }

        /// <summary>
        /// Relay called through the virtual interface. Its return value is true when any handler
        /// set Cancel, which carries the decision back to the virtual side.
        /// </summary>
        private bool ControlFocusingEventHandler()
        {
            CancelEventArgs args = new CancelEventArgs();
            FireEvent(ControlFocusingEvent, args);
            return args.Cancel;
        }

        /// <summary>
        /// Same relay shape for losing focus.
        /// </summary>
        private bool ControlLosingFocusEventHandler()
        {
            CancelEventArgs args = new CancelEventArgs();
            FireEvent(ControlLosingFocusEvent, args);
            return args.Cancel;
        }

        /// <summary>
        /// Same relay shape for list box selection.
        /// </summary>
        private bool ControlListBoxSelectEventHandler()
        {
            CancelEventArgs args = new CancelEventArgs();
            FireEvent(ControlListBoxSelectEvent, args);
            return args.Cancel;
        }

        /// <summary>
        /// Same relay shape for popup display.
        /// </summary>
        private bool ControlPopupDisplayingEventHandler()
        {
            CancelEventArgs args = new CancelEventArgs();
            FireEvent(ControlPopupDisplayingEvent, args);
            return args.Cancel;
        }

        #endregion

        #region ISiebelControlElement Members

        #region Fields

        /// <summary>
        /// Kept only locally; nothing here changes it except the IsReadyToInteract setter.
        /// </summary>
        bool mIsReadyToInteract = false;
        SiebelControlType mControlType;
        SiebelOpenUIViewTarget mView;

        #endregion

        #region Five New Members

        /// <summary>
        /// The name of the parent Siebel applet.
        /// </summary>
        public string AppletName
        {
            get
            {
                // Like every forwarding member here, this passes mObjectUri by reference, so the
                // virtual interface may update the stored URI.
                return this.mVirtualInterface.GetAppletName(ref this.mObjectUri);
            }
        }

        /// <summary>
        /// Saves the readiness of the control to interact.
        /// </summary>
        public bool IsReadyToInteract
        {
            get { return mIsReadyToInteract; }
            set { mIsReadyToInteract = value; }
        }

        /// <summary>
        /// Value of form field associated with this instance.
        /// </summary>
        public override string Value
        {
            get
            {
                return mVirtualInterface.GetValue(ref mObjectUri);
            }
            set
            {
                mVirtualInterface.SetValue(ref mObjectUri, value);
            }
        }

        /// <summary>
        /// Name of associated control.
        /// </summary>
        public string ControlName
        {
            get
            {
                return mVirtualInterface.GetControlName(ref mObjectUri);
            }
        }

        /// <summary>
        /// Type of control.
        /// </summary>
        public SiebelControlType ControlType
        {
            // Fixed by Initialize rather than read from the virtual interface.
            get { return mControlType; }
        }

        public SiebelOpenUIViewTarget View
        {
            get { return mView; }
        }

        #endregion

        #region Other Implemented Members

        /// <summary>
        /// Gets or sets whether the form field associated with this instance is dirty (i.e. been modified).
        /// </summary>
        public bool Dirty
        {
            get
            {
                return mVirtualInterface.GetDirty(ref mObjectUri);
            }
            set
            {
                mVirtualInterface.SetDirty(ref mObjectUri, value);
            }
        }

        /// <summary>
        /// Returns whether this field has the input focus.
        /// </summary>
        public bool Focused
        {
            get
            {
                return mVirtualInterface.GetFocused(ref mObjectUri);
            }
        }

        /// <summary>
        /// Gets the display format for this field.
        /// </summary>
        public string Format
        {
            get
            {
                return mVirtualInterface.GetFormat(ref mObjectUri);
            }
            set
            {
            }
        }
        
        /// <summary>
        /// If true, input to this control is not permitted.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return mVirtualInterface.GetReadOnly(ref mObjectUri);
            }
        }

        /// <summary>
        /// Maximum permissible length of data allowed in text fields.
        /// </summary>
        public int MaxLength
        {
            get
            {
                return mVirtualInterface.GetMaxLength(ref mObjectUri);
            }
        }

        public void HidePopup()
        {
            mVirtualInterface.HidePopup(ref mObjectUri);
        }

        public void ShowPopup()
        {
            mVirtualInterface.ShowPopup(ref mObjectUri);
        }

        public void SiebelScrollIntoView()
        {
            // This overload passes false for alignWithTop.
            mVirtualInterface.SiebelScrollIntoView(ref mObjectUri, false);
        }

        public void SiebelScrollIntoView(bool alignWithTop)
        {
            mVirtualInterface.SiebelScrollIntoView(ref mObjectUri, alignWithTop);
        }

        #endregion

        #region Additional Convenience Members
		
        public string SiebelName
        {
            // Read from the owning view, which stays null until Initialize sets it.
            get { return this.View.GetSiebelName(); }
        }

        public string SiebelTitle
        {
            get { return this.View.GetViewTitle(); }
        }

        #endregion
        #endregion
    }
}
