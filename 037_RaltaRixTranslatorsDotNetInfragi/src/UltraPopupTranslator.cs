/*
 * Lets a toolbar popup be driven through the virtual toolbar interface, where the only working
 * action is clicking a tool by its caption. PerformClick resolves the ObjectUri through the
 * broker, then walks non-public members by reflection from the popup down to its menu items and
 * their tools, comparing each tool's caption with the requested text. A failure high in that chain
 * ends the call after a trace, while a failure on a single item or tool only skips it. The first
 * caption match is scrolled into view and its default action invoked, and the search stops there.
 */
using System.Collections;
using System.Reflection;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using System;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.Infragistics
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    // we are not really translating a UltraPopup but an UltraPopupToolButton
    // so we can pretend it is a toolbar button :-)
    public class UltraPopupTranslator : BaseControlTranslator, IVirtualToolBar
    {
        #region Constructors

        public UltraPopupTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) { }
        
        #endregion

        #region Fields

        /// <summary>
        /// Two slots: the method name and the member that could not be read.
        /// </summary>
        private const string LOG_MESSAGE = "UltraPopup.{0}: Failed to get {1}";
        /// <summary>
        /// Used only as the name in trace messages.
        /// </summary>
        private const string ULTRA_POPUP = "UltraPopup";
        #endregion

        #region Overridden Properties

        /// <summary>
        /// Null is rejected with a verbose trace; other objects are accepted when
        /// Utilities.IsSubclassOf matches their type against the toolbars namespace string.
        /// </summary>
        public override bool Supports(object o)
        {
            if (o == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraPopupTranslator.Supports: o is null");
                return false;
            }

            var type = o.GetType();
            if (!Utilities.IsSubclassOf(type, "Infragistics.Win.UltraWinToolbars"))
            {
                return false;
            }

            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraPopupTranslator.Supports: {0} in {1}", type, type.Module.Name);
            return true;
        }

        public override string VirtualInterfaceTypeName(object o)
        {
            // Both names are returned only for supported objects, and an empty string otherwise.
            return Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualToolBar,RaltaRix.Virtual.Interfaces" : string.Empty;
        }

        public override string TargetTypeName(object o)
        {
            return Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualToolBar, RaltaRix.Adapters.Virtual" : string.Empty;
        }

        #endregion

        #region IVirtualToolbar Implementation

        /// <summary>
        /// GetGroupCount and ShowDropDownMenu always throw NotSupportedException.
        /// </summary>
        public virtual int GetGroupCount(ref ObjectUri o)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// When no tool caption matches, or buttonText is null, the loops finish without clicking
        /// anything and without a trace, because string.Equals with a null argument returns false.
        /// </summary>
        public virtual void PerformClick(ref ObjectUri o, string buttonText)
        {
            var ultraPopup = VerifyInfragisticsUltraPopup(o, "PerformClick");

            object menuAgentAsObject;
            // MenuAgent, PopupTool and PrimaryCollection are each read as non-public instance
            // properties of the object found before it; any missing link ends the call.
            if (!Utilities.GetProperty(ultraPopup, null, "MenuAgent", out menuAgentAsObject, BindingFlags.Instance | BindingFlags.NonPublic) ||
                menuAgentAsObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'MenuAgent'");
                return;
            }

            object popupToolAsObject;
            if (!Utilities.GetProperty(menuAgentAsObject, null, "PopupTool", out popupToolAsObject, BindingFlags.Instance | BindingFlags.NonPublic) ||
                popupToolAsObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'PopupTool'");
                return;
            }

            object primaryCollectionAsObject;
            if (!Utilities.GetProperty(popupToolAsObject, null, "PrimaryCollection", out primaryCollectionAsObject, BindingFlags.Instance | BindingFlags.NonPublic) ||
                primaryCollectionAsObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'PrimaryCollection'");
                return;
            }

            object menuItemsEnumeratorAsObject;
            // GetEnumerator is invoked by reflection, and the result must be a non-generic
            // IEnumerator for the items to be walked.
            if (!Utilities.InvokeMethod(primaryCollectionAsObject, null, "GetEnumerator", out menuItemsEnumeratorAsObject) ||
                menuItemsEnumeratorAsObject == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'MenuItems GetEnumerator'");
                return;
            }

            var menuIntemsEnumerator = menuItemsEnumeratorAsObject as IEnumerator;
            if (menuIntemsEnumerator == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'first menuItemsEnumerator'");
                return;
            }

            while (menuIntemsEnumerator.MoveNext())
            {
                object toolsAsObject;
                // A menu item without Tools, or whose Tools can't be enumerated, is skipped and
                // the search moves to the next item.
                if (!Utilities.GetProperty(menuIntemsEnumerator.Current, null, "Tools", out toolsAsObject) ||
                    toolsAsObject == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'Tools'");
                    continue;
                }

                object toolsEnumeratorAsObject;
                if (!Utilities.InvokeMethod(toolsAsObject, null, "GetEnumerator", out toolsEnumeratorAsObject) ||
                    toolsEnumeratorAsObject == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'Tools GetEnumerator'");
                    continue;
                }

                var toolsEnumerator = toolsEnumeratorAsObject as IEnumerator;
                if (toolsEnumerator == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'second toolsEnumerator'");
                    continue;
                }

                while (toolsEnumerator.MoveNext())
                {
                    object commonPropsAsObject;
                    // The caption sits on the tool's SharedProps object; a tool lacking either is
                    // skipped.
                    if (!Utilities.GetProperty(toolsEnumerator.Current, null, "SharedProps", out commonPropsAsObject) ||
                        commonPropsAsObject == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'SharedProps'");
                        continue;
                    }

                    object captionAsObject;
                    if (!Utilities.GetProperty(commonPropsAsObject, null, "Caption", out captionAsObject) ||
                        captionAsObject == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'Caption'");
                        continue;
                    }

                    var caption = (string)captionAsObject;
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "{0}.PerformClick: Found {1}", ULTRA_POPUP, caption);
                    // The match ignores case and culture, so a buttonText of "Save" matches a tool
                    // captioned "SAVE".
                    if (caption.Equals(buttonText, StringComparison.InvariantCultureIgnoreCase))
                    {
                        object resultAsObject;
                        // A failed BringIntoView is traced, but the default action is still tried.
                        if (Utilities.InvokeMethod(toolsEnumerator.Current, null, "BringIntoView", out resultAsObject) == false)
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'BringIntoView'");
                        }

                        // Static is included with the non-public instance flags, so
                        // DoDefaultAction is found whichever way it is declared.
                        var bindingFlags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
                        if (Utilities.InvokeMethod(toolsEnumerator.Current, null, "DoDefaultAction", out resultAsObject, bindingFlags) == false)
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "PerformClick", "'DoDefaultAction'");
                        }
                        // Returns after the first match, so only one tool is clicked even when
                        // several share the caption.
                        return;
                    }

                }
            }

        }

        public virtual void ShowDropDownMenu(ref ObjectUri o, string buttonText)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Only checks that the id resolves to an object. A null result is traced at error level
        /// and thrown as ArgumentNullException naming o.
        /// </summary>
        object VerifyInfragisticsUltraPopup(ObjectUri o, string methodName)
        {
            var toolbar = Broker.GetObjectFromId(o.Id);
            if (toolbar == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, ULTRA_POPUP);
                throw new ArgumentNullException("o");
            }

            return toolbar;
        }

        #endregion
    }
}
