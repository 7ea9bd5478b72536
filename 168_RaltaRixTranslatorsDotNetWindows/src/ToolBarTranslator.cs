/*
 * Exposes Windows Forms ToolBar controls through the virtual toolbar interface, with the broker
 * mapping ids to live objects. Subscribing to a toolbar's events registers each of its buttons
 * that the broker does not yet hold: it sends a creation notification carrying the button's URI
 * and the toolbar's URI, then hands the button to the button translator. Remote calls resolve the
 * toolbar from the broker by id before counting buttons or raising a click. When the toolbar's
 * handle is destroyed, its buttons are removed from the broker.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    public class ToolBarTranslator : BaseControlTranslator, IVirtualToolBar

    {
        #region Class [Public] -- Members



        /// <summary>
        /// A single button translator is created in the constructor and handles every button of
        /// every toolbar served by this instance.
        /// </summary>
        protected readonly ToolBarButtonTranslator mToolBarButtonTranslator;

        #endregion

        #region Class [Public] -- Methods

        public ToolBarTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
            mToolBarButtonTranslator = new ToolBarButtonTranslator(virtualBroker, invokeManagementService);
        }

        /// <summary>
        /// A ToolBarButton also returns true here, so the two type-name methods below give toolbar
        /// names for a button as well.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null) return false;
            if (o is ToolBar) return true;
            if (o is ToolBarButton) return true;

            return false;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            // Unsupported objects, including null, get an empty string instead of an exception.
            if (Supports(o))
                return "RaltaRix.Virtual.Interfaces.IVirtualToolBar,RaltaRix.Virtual.Interfaces";

            return string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            if (Supports(o))
                return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualToolBar, RaltaRix.Adapters.Virtual";

            return string.Empty;
        }

        #endregion

        #region Class [Public] -- Implementation of IVirtualToolBar

        /// <summary>
        /// The result is the number of buttons; for example, a toolbar with three buttons returns
        /// 3.
        /// </summary>
        public virtual int GetGroupCount(ref ObjectUri o)
        {
            ToolBar pToolBar = Broker.GetObjectFromId(o.Id) as ToolBar;
            // An id that does not resolve to a ToolBar, whether unknown or of another type, ends
            // in an ArgumentNullException naming the parameter.
            if (pToolBar == null) throw new ArgumentNullException("o");
            return pToolBar.Buttons.Count;
        }

        public virtual void PerformClick(ref ObjectUri o, string buttonText)
        {
            ToolBar toolBar = Broker.GetObjectFromId(o.Id) as ToolBar;
            if (toolBar == null) throw new ArgumentNullException("o");
            // Buttons with null Text are skipped, and the first button whose Text equals
            // buttonText exactly (case-sensitive) wins, so later buttons with the same text are
            // never clicked.
            foreach (ToolBarButton item in toolBar.Buttons)
            {
                if (item.Text != null && item.Text.Equals(buttonText))
                {
                    // The event args wrap the matched button so that click handlers can see which
                    // button was hit.
                    ToolBarButtonClickEventArgs args = new ToolBarButtonClickEventArgs(item);
                    WinFormsUtils.RaiseEvent(toolBar, "OnButtonClick", args);
                    return;
                }
            }

            // When no button matches, only a warning is traced and the caller gets no error.
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "ToolBarTranslator.PerformClick: Failed to find a ToolBarButton with text " + buttonText);
        }

        public virtual void ShowDropDownMenu(ref ObjectUri o, string buttonText)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Class [Public] -- overide of BaseControlTranslator methods

        public override void SubscribeToEvents(object o)
        {
            // The base subscription runs first, and only then are the toolbar's buttons
            // registered.
            base.SubscribeToEvents(o);

            ToolBar toolBar = o as ToolBar;
            if (toolBar != null)
            {
                IList items = toolBar.Buttons;
                foreach (var toolBarButton in items)
                {
                    // Buttons are registered only here, so a button added later is not registered
                    // until the toolbar is subscribed again.
                    CreateChild(toolBar, toolBarButton);
                }
            }
        }

        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);
            ToolBar toolBar = o as ToolBar;
            if (toolBar != null)
            {
                IList items = toolBar.Buttons;
                foreach (var toolBarButton in items)
                {
                    // Only the buttons' translators are unsubscribed here; the buttons stay in the
                    // broker until the handle is destroyed.
                    UnSubscribeToChildControlEvents(toolBarButton);
                }
            }
        }

        #endregion

        #region Class [Private] -- private - child creation and delete

        private void CreateChild(object toolBar, object toolBarButton)
        {
            ulong toolBarId = Broker.GetObjectId(toolBar);
            ulong translatorId = Broker.GetTranslatorId(this);
            IntPtr hwndTopLevelParent = Broker.GetTopLevelHwndForObject(toolBarId);
            // The parent URI is built from the toolbar's own object id and this translator's id,
            // so the button is reported as a child of the toolbar.
            IpcUri parentIpcUriChild = new IpcUri(Broker.ProcessId, Broker.BrokerId, translatorId, toolBarId);

            // This check stops a repeated subscribe from sending a second creation notification
            // for a button already known to the broker.
            if (!Broker.ContainsObject(toolBarButton))
            {
                var childTranslator = GetToolBarButtonTranslator(toolBarButton);

                if (childTranslator != null)
                {
                    ulong nTranslator = Broker.GetTranslatorId(childTranslator);
                    ulong nChild = Broker.GetObjectId(toolBarButton);
                    IpcUri ipcUriChild = new IpcUri(Broker.ProcessId, Broker.BrokerId, nTranslator, nChild);

                    // The notification goes out before the child subscribes to its events and
                    // before it is tied to the top-level window.
                    Broker.SendControlCreatedNotification(hwndTopLevelParent,
                                                              ipcUriChild,
                                                              parentIpcUriChild,
                                                              childTranslator.VirtualInterfaceTypeName(toolBarButton),
                                                              childTranslator.TargetTypeName(toolBarButton),
                                                              RaltaRix.Translators.DotNet.Virtual.TypeHelper.GetTypeName(toolBarButton),
                                                              RaltaRix.Translators.DotNet.Virtual.TypeHelper.GetVersion(toolBarButton));

                    childTranslator.SubscribeToEvents(toolBarButton);
                    Broker.AssociateControlWithHwnd(ipcUriChild, hwndTopLevelParent);
                }
                else
                {
                    // A button the button translator does not support is only traced and is not
                    // registered.
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, string.Format("{0}.{1}: [{2}] gets NULL translator", (object)"ToolBarTranslator", "CreateChild", toolBarButton));
                }
            }
        }

        private CVirtualControlTranslator GetToolBarButtonTranslator(object item)
        {
            // The method returns null for anything the button translator does not support, and
            // callers skip such items.
            if (mToolBarButtonTranslator.Supports(item))
            {
                return mToolBarButtonTranslator;
            }
            return null;
        }

        /// <summary>
        /// Get the translator to handle the object. Return itself if this toolbarTranslator handle the specified object else return
        /// the translator of the ToolBarButTranslator that handles the object
        /// </summary>
        /// <param name="o">object</param>
        /// <returns>CVirtualControlTranslator</returns>
        public CVirtualControlTranslator GetSpecificTranslator(object o)
        {
            // A ToolBar maps to this translator; anything else maps to the button translator, or
            // to null if that translator rejects it.
            if (o is ToolBar)
                return this;
            else
                return GetToolBarButtonTranslator(o);
        }

        private void UnSubscribeToChildControlEvents(object toolBarButton)
        {
            CVirtualControlTranslator childTranslator = GetToolBarButtonTranslator(toolBarButton);
            if (childTranslator != null)
            {
                childTranslator.UnSubscribeToEvents(toolBarButton);
            }
        }
        #endregion

        #region Class [Public] -- overide CVirtualControlTranslator methods
        public override void OnHandleDestroyed(Object sender, EventArgs e)
        {
            // The base handling runs first, and any exception while removing buttons is traced
            // rather than rethrown.
            base.OnHandleDestroyed(sender, e);
            try
            {
                ToolBar toolBar = sender as ToolBar;

                if (toolBar != null)
                {
                    IList items = toolBar.Buttons;
                    foreach (var toolBarButton in items)
                    {
                        // Every button of the destroyed toolbar is removed, so a later subscribe
                        // registers them again as new children.
                        Broker.RemoveObject(toolBarButton);
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.TraceException(TraceSource.Framework, ex);
            }

        }

        #endregion
    }
}
