/*
 * Presents an embedded Siebel control as an automation target. It forwards property reads, writes
 * and actions to the virtual interface using the object URI, and relays the control's focus, popup
 * and list-box events with cancellation. Each forwarded call first checks ObjectWindow; when no
 * window exists, most members return a neutral default (empty, false or 0) or do nothing. Events
 * follow one pattern: handlers are stored under a static key object, and the virtual interface is
 * subscribed once per key, tracked in SubscribedEvents. That subscription is dropped when the last
 * handler is removed. ShowPopup opens Mvg and Picklist popups by clicking beside the child edit
 * window; every other control type asks the virtual interface instead.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Web;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Siebel.SiebelCommon
{
    [Designer("RaltaRix.Adapters.Siebel.Design.SiebelControlDesigner,RaltaRix.Adapters.Siebel.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class SiebelControlElement : SiebelObjectElement<IVirtualSiebelControl>,
        ISiebelControlElement, ISiebelControl
    {
        #region Events

        /// <summary>
        /// These static objects act only as keys, both for the handler store and for
        /// SubscribedEvents.
        /// </summary>
        private static readonly object ControlFocusingEvent = new object();
        private static readonly object ControlLosingFocusEvent = new object();
        private static readonly object ControlPopupDisplayingEvent = new object();
        private static readonly object ControlListBoxSelectEvent = new object();

        public event CancelEventHandler ControlFocusing
        {
            add
            {
                // The handler is stored first; the virtual event is hooked only when this key is
                // not yet tracked, so adding three handlers produces one subscription.
                this.AddEventHandler(SiebelControlElement.ControlFocusingEvent, value);
                if (!SubscribedEvents.Contains(ControlFocusingEvent))
                {
                    mVirtualInterface.ControlFocusing += new VirtualEventDelegate(this.ControlFocusingEventHandler);
                    SubscribedEvents.Add(ControlFocusingEvent);
                }
            }
            remove
            {
                this.RemoveEventHandler(SiebelControlElement.ControlFocusingEvent, value);
                // Unhooks only after the last handler for this key is gone, and only if a
                // subscription was recorded.
                if (!IsEventHandlerRegister(ControlFocusingEvent) && SubscribedEvents.Contains(ControlFocusingEvent))
                {
                    // While the container is being destroyed, the virtual unsubscribe is skipped,
                    // but the key is still removed so a later add subscribes afresh.
                    if (!mContainer.IsDestroying)
                    {
                        mVirtualInterface.ControlFocusing -= new VirtualEventDelegate(this.ControlFocusingEventHandler);
                    }
                    SubscribedEvents.Remove(ControlFocusingEvent);
                }
            }
        }

        public event CancelEventHandler ControlLosingFocus
        {
            add
            {
                this.AddEventHandler(SiebelControlElement.ControlLosingFocusEvent, value);
                if (!SubscribedEvents.Contains(ControlLosingFocusEvent))
                {
                    // Same once-per-key subscription as ControlFocusing.
                    mVirtualInterface.ControlLosingFocus+= new VirtualEventDelegate(this.ControlLosingFocusEventHandler);
                    SubscribedEvents.Add(ControlLosingFocusEvent);
                }
            }
            remove
            {
                this.RemoveEventHandler(SiebelControlElement.ControlLosingFocusEvent, value);
                if (!IsEventHandlerRegister(ControlLosingFocusEvent) && SubscribedEvents.Contains(ControlLosingFocusEvent))
                {
                    if (!mContainer.IsDestroying)
                    {
                        mVirtualInterface.ControlLosingFocus -= new VirtualEventDelegate(this.ControlLosingFocusEventHandler);
                    }
                    SubscribedEvents.Remove(ControlLosingFocusEvent);
                }
            }
        }

        public event CancelEventHandler ControlPopupDisplaying
        {
            add
            {
                this.AddEventHandler(SiebelControlElement.ControlPopupDisplayingEvent, value);
                if (!SubscribedEvents.Contains(ControlPopupDisplayingEvent))
                {
                    // Same once-per-key subscription as ControlFocusing.
                    mVirtualInterface.ControlPopupDisplaying += new VirtualEventDelegate(this.ControlPopupDisplayingEventHandler);
                    SubscribedEvents.Add(ControlPopupDisplayingEvent);
                }
            }
            remove
            {
                this.RemoveEventHandler(SiebelControlElement.ControlPopupDisplayingEvent, value);
                if (!IsEventHandlerRegister(ControlPopupDisplayingEvent) && SubscribedEvents.Contains(ControlPopupDisplayingEvent))
                {
                    if (!mContainer.IsDestroying)
                    {
                        mVirtualInterface.ControlPopupDisplaying -= new VirtualEventDelegate(this.ControlPopupDisplayingEventHandler);
                    }
                    SubscribedEvents.Remove(ControlPopupDisplayingEvent);
                }
            }
        }

        public event CancelEventHandler ControlListBoxSelect
        {
            add
            {
                this.AddEventHandler(SiebelControlElement.ControlListBoxSelectEvent, value);
                if (!SubscribedEvents.Contains(ControlListBoxSelectEvent))
                {
                    // Same once-per-key subscription as ControlFocusing.
                    mVirtualInterface.ControlListBoxSelect += new VirtualEventDelegate(this.ControlListBoxSelectEventHandler);
                    SubscribedEvents.Add(ControlListBoxSelectEvent);
                }
            }
            remove
            {
                this.RemoveEventHandler(SiebelControlElement.ControlListBoxSelectEvent, value);
                if (!IsEventHandlerRegister(ControlListBoxSelectEvent) && SubscribedEvents.Contains(ControlListBoxSelectEvent))
                {
                    if (!mContainer.IsDestroying)
                    {
                        mVirtualInterface.ControlListBoxSelect -= new VirtualEventDelegate(this.ControlListBoxSelectEventHandler);
                    }
                    SubscribedEvents.Remove(ControlListBoxSelectEvent);
                }
            }
        }

        /// <summary>
        /// Fires to all stored handlers with a fresh CancelEventArgs and hands its Cancel flag back
        /// to the virtual interface; a handler that sets e.Cancel = true makes this return true.
        /// </summary>
        private bool ControlFocusingEventHandler()
        {
            CancelEventArgs ce = new CancelEventArgs();
            this.FireEvent(ControlFocusingEvent, ce);
            return ce.Cancel;
        }

        /// <summary>
        /// Same relay as ControlFocusingEventHandler, for the losing-focus key.
        /// </summary>
        private bool ControlLosingFocusEventHandler()
        {

            CancelEventArgs ce = new CancelEventArgs();
            this.FireEvent(ControlLosingFocusEvent, ce);
            return ce.Cancel;

        }

        /// <summary>
        /// Same relay, for the list-box select key.
        /// </summary>
        private bool ControlListBoxSelectEventHandler()
        {

            CancelEventArgs ce = new CancelEventArgs();
            this.FireEvent(ControlListBoxSelectEvent, ce);
            return ce.Cancel;

        }

        /// <summary>
        /// Same relay, for the popup-displaying key.
        /// </summary>
        private bool ControlPopupDisplayingEventHandler()
        {
            CancelEventArgs ce = new CancelEventArgs();
            this.FireEvent(ControlPopupDisplayingEvent, ce);
            return ce.Cancel;
        }



        #endregion
        #region Properties

        #region SiebelObjectElement
        // Defines if a target is ready to be interacted with.
        // Sometimes targets are found when they are not yet ready to be
        // interacted with, so this indicates if the target may be interacted with or not
        private bool mIsReadyToInteract = false;

        /// <summary>
        /// Plain flag with no side effects; OnObjectWindowFound reads it to decide whether to
        /// report a document change.
        /// </summary>
        public bool IsReadyToInteract
        {
            get { return mIsReadyToInteract; }
            set { mIsReadyToInteract = value; }
        }

        
        /// <summary>
        /// Returns an empty string when no object window exists; the setter is then silently
        /// ignored.
        /// </summary>
        public string Format
        {
            get
            {
                if (ObjectWindow != null)
                {
                    return mVirtualInterface.GetFormat(ref mObjectUri);
                }
                else
                {
                    return string.Empty;
                }
            }
            set
            {
                if (ObjectWindow != null)
                {
                    mVirtualInterface.SetFormat(ref mObjectUri, value);
                }
            }
        }

        string mControlName;
        public string ControlName
        {
            get
            {
                // The name is cached once read; if no window is found, the field stays null and
                // the lookup is retried on the next get.
                if (mControlName == null)
                {
                    IWindow w = FindObjectWindow(true);
                    if (w != null)
                    {
                        mControlName = mVirtualInterface.GetControlName(ref mObjectUri);
                    }
                }
                return mControlName;
            }
        }

        public SiebelControlType ControlType
        {
            get
            {
                IWindow win = ObjectWindow;
                if (win != null)
                {
                    // Enum.Parse is case-insensitive here, so "picklist" maps to Picklist. A null
                    // or unrecognized string raises an exception, which is wrapped with the
                    // offending value.
                    string ctype = mVirtualInterface.GetControlType(ref mObjectUri);
                    try
                    {
                        return (SiebelControlType)Enum.Parse(typeof(SiebelControlType), ctype, true);
                    }
                    catch (Exception e)
                    {
                        throw new Torrovio.Exceptions.BaseApplicationException(string.Format("Siebel control type {0} is null or not known.", ctype), e);
                    }
                }
                else
                {
                    // Unlike the other properties, a missing window throws here rather than
                    // returning a default.
                    throw new Torrovio.Exceptions.BaseApplicationException("Error getting Siebel control type.");
                }
            }
        }
        public bool Dirty
        {
            get
            {
                // Reads false without a window; the setter below is then a no-op.
                IWindow win = ObjectWindow;
                if (win != null)
                {
                    return mVirtualInterface.GetDirty(ref mObjectUri);
                }
                else
                {
                    return false;
                }
            }
            set
            {
                IWindow win = ObjectWindow;
                if (win != null)
                {
                    mVirtualInterface.SetDirty(ref mObjectUri, value);
                }
            }
        }

        public bool Focused
        {
            get
            {
                // Reports false when no object window exists.
                IWindow win = ObjectWindow;
                if (win != null)
                {
                    return mVirtualInterface.GetFocused(ref mObjectUri);
                }
                else
                {
                    return false;
                }
            }
        }

        public bool ReadOnly
        {
            get
            {
                // Reports false when no object window exists.
                IWindow win = ObjectWindow;
                if (win != null)
                {
                    return mVirtualInterface.GetReadOnly(ref mObjectUri);
                }
                else
                {
                    return false;
                }
            }
        }

        public int MaxLength
        {
            get
            {
                // Yields 0 when no object window exists.
                IWindow win = ObjectWindow;
                if (win != null)
                {
                    return mVirtualInterface.GetMaxLength(ref mObjectUri);
                }
                else
                {
                    return 0;
                }
            }
        }

        /* Value is defined in HtmlElement et al. */
        public override string Value
        {
            get
            {
                string value = string.Empty;
                IWindow win = ObjectWindow;
                if (win != null)
                {
                    // Returns the virtual value directly; with no window, the empty string
                    // initialized above is returned.
                    return mVirtualInterface.GetValue(ref mObjectUri);
                }
                return value;
            }
            set
            {
                //clear editor if there
                IWindow editor = this.FindOverlayWindow();
                // The overlay click happens before the write and runs even when ObjectWindow is
                // null.
                if (editor != null)
                {
                    editor.PerformSynchronousClick();
                }

                IWindow win = ObjectWindow;
                if (win != null)
                {
                    mVirtualInterface.SetValue(ref mObjectUri, value);
                }
                return;
            }
        }

        public override void Focus()
        {
            // Focus is forwarded only when an object window exists.
            IWindow win = ObjectWindow;
            if (win != null)
            {
                mVirtualInterface.Focus(ref mObjectUri);
            }
        }

        public void HidePopup()
        {
            // With no object window, nothing is hidden.
            IWindow win = ObjectWindow;
            if (win != null)
            {
                mVirtualInterface.HidePopup(ref mObjectUri);
            }
        }

        public void ShowPopup()
        {
            // ControlType throws when no window exists, so ShowPopup throws in that case too.
            SiebelControlType controlType = ControlType;
            // Mvg and Picklist controls are opened by a simulated click; every other type uses the
            // virtual interface.
            if ((controlType == SiebelControlType.Mvg) || (controlType == SiebelControlType.Picklist))
            {
                // An open overlay editor is clicked away first, as in the Value setter, before the
                // control is focused.
                IWindow editorWindow = FindOverlayWindow();
                if (editorWindow != null)
                {
                    editorWindow.PerformSynchronousClick();
                }

                Focus();
                IWindow ctl = ObjectWindow;
                if (ctl != null)
                {
                    // Looks for a direct child window of class EDIT inside the control's window.
                    IntPtr editWindow = User.FindWindowEx(ctl.Handle, IntPtr.Zero, "EDIT", null);

                    // If the edit child is missing, the window is repainted and the search is
                    // tried exactly once more.
                    if (editWindow == IntPtr.Zero)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, null, string.Format("SiebelControlElement.ShowPopup - Edit window not found for {0} - redrawing", ctl));
                        User.RedrawWindow(ctl.Handle, IntPtr.Zero, IntPtr.Zero, 0x0102u /* RDW_INTERNALPAINT | RDW_UPDATENOW */);
                        editWindow = User.FindWindowEx(ctl.Handle, IntPtr.Zero, "EDIT", null);
                    }

                    if (editWindow != IntPtr.Zero)
                    {
                        // The handle is mapped to a window object through the process; if neither
                        // a known nor a queued window exists, no click happens.
                        IWindow editWindowVirtual = ctl.Process.GetWindowOrEnqueuedWindow(editWindow);
                        if (editWindowVirtual != null)
                        {
                            // The click lands 5 pixels right of the edit's right edge, at the
                            // control's vertical middle; with Right = 200 and Height = 20, the
                            // click is at (205, 10).
                            int x = editWindowVirtual.Bounds.Right + 5;
                            int y = ctl.Height / 2;
                            Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, null, string.Format("-=- SIEBEL Clicked, x:{0} , y: {1}", x, y));
                            // The edit window gets focus before the click is sent to the control
                            // window.
                            editWindowVirtual.Focus();
                            ctl.PerformClick(x, y);
                        }
                    }
                }
            }
            else
            {
                IWindow win = ObjectWindow;
                if (win != null)
                {
                    mVirtualInterface.ShowPopup(ref mObjectUri);
                }
            }
        }
        #endregion
        #endregion

        #region Protected interface

        protected override void OnObjectWindowFound(IWindow window)
        {
            base.OnObjectWindowFound (window);

            // One timestamp is taken and used for both the trace and the document change, so both
            // record the same moment.
            DateTime start = DateTime.Now;
            Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, null, string.Format("Siebel.OnObjectWindowFound, timestamp={0:hh:mm:ss.fff}, IsAttached={1}, IsReadyToInteract={2}", start, this.IsAttached, this.IsReadyToInteract));

            // Only a target that is ready but not yet attached makes the document re-evaluate, as
            // if an element had just been added.
            if (!this.IsAttached && IsReadyToInteract)
            {
                Document.HandleDocumentChange(Web.WebBase.Targets.HtmlDocumentPendingChangeType.ElementAdded, start);
            }
        }
		#endregion

        #region Public motheds

        #region SiebelObjectElement

        /// <summary>
        /// Scrolls the control into view, aligned with the top.
        /// </summary>
        public void SiebelScrollIntoView()
        {
            // Aligns with the top by default.
            SiebelScrollIntoView(true);
        }

        /// <summary>
        /// Scrolls the control into view.
        /// </summary>
        /// <param name="alignWithTop">whether to align the control with the top</param>
        public void SiebelScrollIntoView(bool alignWithTop)
        {
            System.Diagnostics.Debug.Print("Scrolling control into view.");
            // Delegates to the base ScrollIntoView after a debug print.
            base.ScrollIntoView(alignWithTop);
        }
		#endregion
		#endregion
    }
}
