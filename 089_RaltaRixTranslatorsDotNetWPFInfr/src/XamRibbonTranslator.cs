/*
 * Translates an Infragistics XamRibbon, recognised by its exact type name, into the IWPFToolBar
 * virtual interface. It treats as its contents only the items of the ribbon's ApplicationMenu,
 * which GetXamRibbonItems reaches by reflection. GetGroupCount counts those items, and
 * PerformClick invokes the non-public OnClick of each item whose Content equals the requested
 * text. On subscription, each menu item that the broker does not yet hold and that the embedded
 * WPFButtonTranslator supports is announced to the broker as a child of the ribbon and subscribed
 * through that button translator. Unsubscription walks the same items and makes the same
 * translator choice.
 */
using System;
using System.Collections;
using System.Reflection;

using Torrovio.Interop;
using RaltaRix.Adapters.DotNet.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.WPF.Infragistics
{
    /// <summary>
    /// Translator class for creating Virtual objects from Infragistics XamRibbon objects.
    /// </summary>
    public class XamRibbonTranslator : WPFToolBarTranslator, IWPFToolBar
    {
        #region Consts

        /// <summary>
        /// Name of the class being translated
        /// </summary>
        private const string TRANSLATOR = "Infragistics XamRibbonTranslator";
        /// <summary>
        /// Format for warnings, where {0} takes the method name and {1} names what could not be
        /// obtained.
        /// </summary>
        private const string LOG_MESSAGE_FAILED_TO_GET = "Infragistics XamRibbonTranslator.{0}: Failed to get {1}";
        /// <summary>
        /// Matched exactly against GetType().ToString(), so types derived from XamRibbon are not
        /// recognised.
        /// </summary>
        private const string XAMRIBBON_CLASS = "Infragistics.Windows.Ribbon.XamRibbon";

        #endregion

        #region Fields

        /// <summary>
        /// One button translator, built with the same broker and invoke service as this one,
        /// handles every ribbon menu item it supports; it is the only child translator
        /// GetItemTranslator can return.
        /// </summary>
        private WPFButtonTranslator mButtonTranslator;

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="virtualBroker">The main virtual broker object</param>
        /// <param name="invokeManagementService">An instance of a CInvokeManagementService object.</param>
        public XamRibbonTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        {
            this.mButtonTranslator = new WPFButtonTranslator(virtualBroker, invokeManagementService);
        }

        /// <seealso cref="CVirtualControlTranslator.Supports"/>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Info, "Infragistics XamRibbonTranslator.Supports: o is null");
                return false;
            }

            if (o.GetType().ToString() == XAMRIBBON_CLASS)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Info, "{0}.Supports: {1} in {2}", TRANSLATOR, o.GetType(), o.GetType().Module.Name);
                return true;
            }

            return false;
        }

        /// <seealso cref="CVirtualControlTranslator.VirtualInterfaceTypeName"/>
        public override string VirtualInterfaceTypeName(object o)
        {
            // Both type-name methods return names only when Supports accepts the object, and an
            // empty string otherwise.
            if (this.Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.Interfaces.IWPFToolBar, RaltaRix.Adapters.DotNet.Interfaces";
            }

            return string.Empty;
        }

        /// <seealso cref="CVirtualControlTranslator.TargetTypeName"/>
        public override string TargetTypeName(object o)
        {
            if (this.Supports(o))
            {
                return "RaltaRix.Adapters.DotNet.WPF.ToolBar, RaltaRix.Adapters.DotNet";
            }

            return string.Empty;
        }
        
        /// <seealso cref="IVirtualContextControl.GetGroupCount"/>
        public int GetGroupCount(ref ObjectUri o)
        {
            // Unlike PerformClick, an unresolved id or unreadable menu items give 0 here instead
            // of an exception.
            object xamRibbon = this.Broker.GetObjectFromId(o.Id);
            IList items;
            if (xamRibbon == null || !this.GetXamRibbonItems(xamRibbon, out items))
            {
                return 0;
            }

            return items.Count;
        }

        /// <seealso cref="IVirtualToolBar.PerformClick"/>
        public override void PerformClick(ref ObjectUri o, string buttonText)
        {
            // Throws ArgumentNullException when the id does not resolve to an object.
            object xamRibbon = this.VerifyInfragisticsXamRibbon(o, "PerformClick");
            if (xamRibbon == null)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "PerformClick", "'XamRibbon'");
                return;
            }

            bool clickOccurred = false;
            IList items;
            if (this.GetXamRibbonItems(xamRibbon, out items))
            {
                // The loop does not stop at the first match, so if two menu items share the same
                // text, both are clicked. Items without readable Content are traced and skipped.
                for (int i = 0; i < items.Count; i++)
                {
                    object content;
                    if (!Utilities.GetProperty(items[i], null, "Content", out content, 
                        BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, null, null) || content == null)
                    {
                        ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "PerformClick", "'Content'");
                        continue;
                    }
                    
                    // Uses Content's own Equals. A string Content matches only an exact,
                    // case-sensitive string, and Content of another type, such as a visual
                    // element, does not match the text.
                    if (content.Equals(buttonText))
                    {
                        object response;
                        // OnClick is a non-public instance method invoked by name. clickOccurred
                        // is set only when the invocation reports success, so a matching item
                        // whose call fails still leads to the warning below.
                        if (Utilities.InvokeMethod(items[i], null, "OnClick", out response, BindingFlags.NonPublic | BindingFlags.Instance))
                        {
                            clickOccurred = true;
                        }
                    }
                }
            }

            if (!clickOccurred)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Warning, "Infragistics XamRibbonTranslator.PerformClick: no item found to click");
            }
        }

        #region Subscribe/UnSubscribe

        /// <seealso cref="CVirtualControlTranslator.SubscribeToEvents"/>
        public override void SubscribeToEvents(object o)
        {
            // The base subscription runs before the type check, so it has already run for a null
            // or foreign object by the time ArgumentNullException is thrown.
            base.SubscribeToEvents(o);

            // Any object that is not exactly a XamRibbon is rejected with ArgumentNullException,
            // whether it is null or not.
            if (o == null || !o.GetType().ToString().Equals(XAMRIBBON_CLASS))
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, "SubscribeToEvents", o);
                throw new ArgumentNullException("o");
            }

            IList items;
            if (!this.GetXamRibbonItems(o, out items))
            {
                return;
            }
            
            // Each menu item is offered to CreateChild, which skips items the broker already holds
            // and items that have no translator.
            foreach (object item in items)
            {
                this.CreateChild(o, item);
            }
        }

        /// <seealso cref="CVirtualControlTranslator.UnSubscribeToEvents"/>
        public override void UnSubscribeToEvents(object o)
        {
            base.UnSubscribeToEvents(o);

            if (o == null || !o.GetType().ToString().Equals(XAMRIBBON_CLASS))
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, "UnSubscribeToEvents", o);
                throw new ArgumentNullException("o");
            }

            IList items;
            if (!this.GetXamRibbonItems(o, out items))
            {
                return;
            }

            foreach (object item in items)
            {
                // Items go through the same translator choice as on subscription, so only items
                // the button translator supports are unsubscribed.
                this.UnSubscribeToChildControlEvents(item);
            }
        }

        private void CreateChild(object xamRibbon, object item)
        {
            // The parent URI identifies the ribbon by this translator's id and the ribbon's object
            // id, within this broker and process.
            ulong hexRepId = this.Broker.GetObjectId(xamRibbon);
            ulong translatorId = this.Broker.GetTranslatorId(this);
            IntPtr topLevelHWnd = this.Broker.GetTopLevelHwndForObject(hexRepId);
            IpcUri parentUri = new IpcUri(this.Broker.ProcessId, this.Broker.BrokerId, translatorId, hexRepId);

            // Items already held by the broker are left alone, so repeated subscriptions never
            // announce the same child twice.
            if (!this.Broker.ContainsObject(item))
            {
                var translator = this.GetItemTranslator(item);
                if ( translator == null)
                {
                    return;
                }

                ulong hId = this.Broker.GetTranslatorId(translator);
                ulong hId2 = this.Broker.GetObjectId(item);
                // The child URI pairs the chosen item translator's id with the item's object id.
                IpcUri subject = new IpcUri(this.Broker.ProcessId, this.Broker.BrokerId, hId, hId2);

                // The interface and target names come from the item translator, while the type
                // name and version passed are those of the ribbon, not of the item.
                this.Broker.SendControlCreatedNotification(topLevelHWnd, subject, parentUri, 
                    translator.VirtualInterfaceTypeName(item), translator.TargetTypeName(item), 
                    RaltaRix.Translators.DotNet.Virtual.TypeHelper.GetTypeName(xamRibbon), 
                    RaltaRix.Translators.DotNet.Virtual.TypeHelper.GetVersion(xamRibbon));
                // Once the child has been announced, its translator hooks its events and the child
                // is tied to the ribbon's top-level window handle.
                translator.SubscribeToEvents(item);
                this.Broker.AssociateControlWithHwnd(subject, topLevelHWnd);
            }
        }

        /// <summary>
        /// Gets the instance's proper translator given the current control.
        /// </summary>
        /// <returns>The instance's proper translator. This could be itself.</returns>
        private CVirtualControlTranslator GetItemTranslator(object item)
        {
            // Only items the button translator supports get a translator; for any other item null
            // is returned and the caller skips it.
            if (this.mButtonTranslator.Supports(item))
            {
                return this.mButtonTranslator;
            }

            return null;
        }
        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Get the Items property from XamRibbon.ApplicationMenu
        /// </summary>
        private bool GetXamRibbonItems(object xamRibbon, out IList items)
        {
            object applicationMenu;
            // Both lookups are made by name through reflection. A missing or null ApplicationMenu,
            // missing or null Items, or Items that is not an IList each end with items set to null
            // and false returned, after tracing which step failed.
            if (!Utilities.GetProperty(xamRibbon, null, "ApplicationMenu", out applicationMenu, 
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, null, null) || applicationMenu == null)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetXamRibbonItems", "'ApplicatinMenu'");
                items = null;
                return false;
            }

            object result;
            if (!Utilities.GetProperty(applicationMenu, null, "Items", out result, 
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, null, null) || result == null)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetXamRibbonItems", "'Items'");
                items = null;
                return false;
            }

            // as yields null when the value is not an IList, and that case is handled as a
            // failure.
            items = result as IList;
            if (items == null)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET, "GetXamRibbonItems", "Items as IList");
                return false;
            }

            return true;
        }

        /// <summary>
        ///  verify the ObjectUri is resolved as the XamRibbon object
        /// </summary>
        private object VerifyInfragisticsXamRibbon(ObjectUri o, string methodName)
        {
            // Throws ArgumentNullException when the broker holds no object for the id, so a
            // non-null return is the only normal outcome.
            object xamRibbon = this.Broker.GetObjectFromId(o.Id);
            if (xamRibbon == null)
            {
                ScoutInterop.Trace(TraceSource.Translator, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET, methodName, XAMRIBBON_CLASS);
                throw new ArgumentNullException("o");
            }

            return xamRibbon;
        }

        private void UnSubscribeToChildControlEvents(object item)
        {
            // Uses the same translator choice as CreateChild, so items that were never subscribed
            // are skipped here too.
            CVirtualControlTranslator itemTranslator = GetItemTranslator(item);

            if ( itemTranslator != null )
            {
                itemTranslator.UnSubscribeToEvents(item);
            }
        }

        #endregion
    }
}
