/*
 * Exposes explorer bar controls through the virtual tool bar interface, and touches them only by
 * reading properties, calling methods and writing properties by name. Supports checks a live
 * object against a type name, and the two type-name methods use the same check to report the
 * matching virtual interface and target, or an empty string when there is no match. Each operation
 * first resolves the ObjectUri's Id through the broker in VerifyUltraExplorerBarManager, which
 * throws if nothing is registered, and then works on the control's Groups collection. Groups play
 * the part of tool bar buttons: they are counted for GetGroupCount, and a click selects the first
 * group whose Text equals the button text.
 */
namespace RaltaRix.Translators.DotNet.Infragistics {
    using TraceLevel = Torrovio.Interop.TraceLevel;
    using RaltaRix.Translators.DotNet.WindowsForms;
    using RaltaRix.Virtual.Interfaces;
    using RaltaRix.Translators.DotNet.Virtual;
    using Torrovio.Remoting;
    using Torrovio.Interop;
    using System;
    using System.Reflection;
    using global::Translators.DotNet.Common;
    using System.Windows.Forms;
    using System.Collections;

    public class UltraExplorerBarTranslator : BaseControlTranslator, IVirtualToolBar {
        #region Constants

        // Logging constants:
        private const string LOG_MESSAGE = "UltraExplorerBarTranslator.{0}: Failed to get {1}";
        /// <summary>
        /// Type name used by Supports, and also the object name written to the error trace when an
        /// Id resolves to nothing.
        /// </summary>
        private const string ULTRA_EXPLORER_BAR = "Infragistics.Win.UltraWinExplorerBar.UltraExplorerBar";

        #endregion

        public UltraExplorerBarTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService) {
                
        }
        
        /// <summary>
        /// Returns true only when Utilities.IsSubclassOf accepts the object's runtime type against
        /// ULTRA_EXPLORER_BAR. A null object returns false after a verbose trace instead of
        /// throwing.
        /// </summary>
        public override bool Supports(object o) {
            if (o == null) {
                ScoutInterop.Trace(
                    TraceSource.Framework,
                    TraceLevel.Verbose,
                    "UltraExplorerBarTranslator.Supports: o is null");

                return false;
            }

            if (Utilities.IsSubclassOf(o.GetType(), ULTRA_EXPLORER_BAR)) {
                ScoutInterop.Trace(TraceSource.Framework,
                        TraceLevel.Verbose,
                        "UltraExplorerBarTranslator.Supports: {0} in {1}",
                        o.GetType(), o.GetType().Module.Name);
                return true;
            }
            return false;
        }

        // The type name of the virtual interface implemented by this translator:
        public override string VirtualInterfaceTypeName(object o) {
            // Both type-name methods depend on Supports, so an unsupported object gets
            // string.Empty from each of them and never half of the pair.
            return (Supports(o) ? "RaltaRix.Virtual.Interfaces.IVirtualToolBar,RaltaRix.Virtual.Interfaces" : string.Empty);
        }

        // The type name of the virtual target implementing the virtual interface:
        public override string TargetTypeName(object o) {
            return (Supports(o) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualToolBar, RaltaRix.Adapters.Virtual" : string.Empty);
        }

        /// <summary>
        /// Gets the group count.
        /// </summary>
        /// <param name="o">The object URI.</param>
        /// <returns>Returns an integer value</returns>
        public virtual int GetGroupCount(ref RaltaRix.Virtual.Interfaces.ObjectUri o) {
            // Throws ArgumentNullException when the Id resolves to no object, so the -1 results
            // below only cover a Groups value that is missing or not countable.
            object control = this.VerifyUltraExplorerBarManager(o, "GetGroupCount");

            // Get the Groups property
            object groupsObj;
            // -1 marks failure and is kept separate from a real count of 0 for an explorer bar
            // with no groups.
            if (!Utilities.GetProperty(control, null, "Groups", out groupsObj)
                || groupsObj == null) {
                ScoutInterop.Trace(
                    TraceSource.Framework,
                    TraceLevel.Warning,
                    LOG_MESSAGE,
                    "GetGroupCount", "'Groups'");
                return -1;
            }
            // The Groups value is counted only when it implements ICollection. A collection
            // holding three groups returns 3, while a value that is only enumerable falls through
            // to the warning and returns -1.
            ICollection groupsCollection = groupsObj as ICollection;
            if (groupsCollection != null)
                return groupsCollection.Count;
            ScoutInterop.Trace(
                    TraceSource.Framework,
                    TraceLevel.Warning,
                    LOG_MESSAGE,
                    "GetGroupCount", "'Groups Collection'");
            return -1;
        }

        /// <summary>
        /// Performs the click.
        /// </summary>
        /// <param name="o">The object URI.</param>
        /// <param name="buttonText">The button text.</param>
        public virtual void PerformClick(ref RaltaRix.Virtual.Interfaces.ObjectUri o, string buttonText) {
            // VerifyUltraExplorerBarManager returns an Object. Needs to be passed as a WinForms.Control to SelectItem
            Control control = this.VerifyUltraExplorerBarManager(o, "PerformClick") as Control;
            // A click is carried out by selecting the matching group. Nothing is returned, so when
            // no group matches, only verbose traces record it.
            SelectItem(control, buttonText);
        }

        // The explorer bar's groups and items have no drop-down menus.
        public virtual void ShowDropDownMenu(ref RaltaRix.Virtual.Interfaces.ObjectUri o, string buttonText) {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Selects the item.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="itemName">Name of the item.</param>
        public void SelectItem(Control control, string itemName) {
            // Get the group collection property
            object groupsObj;
            // A failure to reach Groups or its enumerator ends the call with a warning and no
            // exception.
            if (!Utilities.GetProperty(control, null, "Groups", out groupsObj)
                || groupsObj == null) {
                ScoutInterop.Trace(
                    TraceSource.Framework,
                    TraceLevel.Warning,
                    LOG_MESSAGE,
                    "SelectItem", "'Groups'");
                return;
            }

            // Get the groups enumerator
            object groupsEnumeratorObj;
            // GetEnumerator is invoked by name with no arguments, so Groups never has to be cast
            // to a known collection type.
            if (!Utilities.InvokeMethod(groupsObj, new object[0], "GetEnumerator", out groupsEnumeratorObj)
                || groupsEnumeratorObj == null) {
                ScoutInterop.Trace(
                    TraceSource.Framework,
                    TraceLevel.Warning,
                    LOG_MESSAGE,
                    "SelectItem", "'GetEnumerator'");
                return;
            }
            // Loop through the objects to find the one we want to select
            IEnumerator groupsEnumerator = groupsEnumeratorObj as IEnumerator;
            if (groupsEnumerator != null) {
                // Groups are scanned in enumeration order. The break means only the first group
                // whose text matches is selected, and later groups with the same text are left
                // alone.
                while (groupsEnumerator.MoveNext()) {
                    object groupObj;
                    object groupTextOject;
                    // Current is read through the property helper, not the IEnumerator member. A
                    // group is skipped when its Current or Text is null.
                    if (Utilities.GetProperty(groupsEnumerator, null, "Current", out groupObj)
                        && groupObj != null
                        && Utilities.GetProperty(groupObj, null, "Text", out groupTextOject)
                        && groupTextOject != null) {
                        string itemText = groupTextOject as string;
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "UltraExplorerBarTranslator: " + itemText);
                        // string.Equals(string) compares ordinally and is case-sensitive, so
                        // "Mail" does not match "mail".
                        if (itemText.Equals(itemName)) {
                            // Selection means writing true to the group's Selected property. A
                            // failed write is logged, but the search still stops here.
                            if (!Utilities.SetProperty(groupObj, true, null, "Selected")) {
                                ScoutInterop.Trace(TraceSource.Framework
                                        , TraceLevel.Warning
                                        , "UltraExplorerBarTranslator.Selected, failed to select item");
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the ObjectUri's Id into the live control through the broker. methodName only
        /// labels the error trace, and callers can count on a non-null return.
        /// </summary>
        private object VerifyUltraExplorerBarManager(RaltaRix.Virtual.Interfaces.ObjectUri o,string methodName) {
            // Get instance of UltraExplorerBar object from unique ID
            object control = base.Broker.GetObjectFromId(o.Id);
            if (control == null) {
                ScoutInterop.Trace(
                    TraceSource.Framework,
                    TraceLevel.Error,
                    LOG_MESSAGE,
                    methodName,
                    ULTRA_EXPLORER_BAR);
                throw new ArgumentNullException("o");
            }

            return control;
        }

    }
}
