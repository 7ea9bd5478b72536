/*
 * Specialises the BaseItem translator for DevComponents ButtonItem objects, inheriting every
 * property accessor and narrowing Supports to the exact ButtonItem type name. Its own PerformClick
 * resolves the button, reads its SubItems collection as an IList, and raises a click on every sub
 * item whose Text equals the given string. VirtualInterfaceTypeName and TargetTypeName report the
 * IVirtualButton interface and the VirtualButton target only for objects Supports accepts, so the
 * two always agree with it.
 */
#region Using Directives

using System;
using System.Reflection;

using RaltaRix.Translators.DotNet.Virtual;

using Torrovio;
using Torrovio.Interop;
using Torrovio.Remoting;

using RaltaRix.Virtual.Interfaces;

using Translators.DotNet.Common;

#endregion

namespace RaltaRix.Translators.DotNet.DevComponents
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    #region ButtonItemTranslator

    /// <summary>
    /// Translator for DevComponents ButtonItem class, allows for querying of the options on
    /// <see cref="BaseItemTranslator"/> translators of type ButtonItem.
    /// </summary>
    public class ButtonItemTranslator : BaseItemTranslator, IVirtualButton
    {
        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="virtualBroker">a reference to the library's translator broker.</param>
        /// <param name="invokeManagementService">An <see cref="IInvokeManagementService"/> to send resultant <see cref="Tracepoint"/>
        /// adapter messages to the invoke client.</param>
        public ButtonItemTranslator(CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
        {
        }

        #endregion

        #region Constants
        /// <summary>
        /// Constant for Translator field, used by Scout tracing.
        /// </summary>
        private const string TRANSLATOR = "DevComponents ButtonItemTranslator";

        /// <summary>
        /// class name
        /// </summary>
        private const string BUTTON_ITEM_CLASS = "DevComponents.DotNetBar.ButtonItem";

        /// <summary>
        /// log error for failing to get some information
        /// </summary>
        private const string LOG_MESSAGE_FAILED_TO_GET = "DevComponents ButtonItemTranslator.{0}: Failed to get {1}";

        #endregion
        #region VirtualControl Implementation

        #region Supports
        /// <summary>
        /// this Boolean checks to see if the Object's type matches this
        /// translator's <see cref="BUTTON_ITEM_CLASS"> class name.
        /// </summary>
        /// <param name="o">dot net object</param>
        /// <returns>true if supported.</returns>
        public override bool Supports(object o)
        {
            // do our check based on info we can't get in a post mortem Assembly scan (so we can't use reflection
            // metadata) - w/p to determine if this is a DevComponnts item
            if (o == null)
            {
                // A null object is traced and rejected without throwing, matching the base
                // translator's behaviour.
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                   TRANSLATOR + ".Supports: o is null");

                return false;
            }

            // dynamic cast - and tell caller yes we support only if not null and class name for RaltaRix target matches our name
            if (o.GetType().ToString().Equals(BUTTON_ITEM_CLASS))
            {
                // Only the exact runtime type name of ButtonItem matches, so objects of any other
                // type, including derived ones, are reported as unsupported here.
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    string.Format("{0}.Supports: {1} in {2}", ButtonItemTranslator.TRANSLATOR, o.GetType(), o.GetType().Module.Name));

                return true;
            }
            else
            {
                return false;
            }
        }


        #endregion

        #region IVirtualButton Implementation

        #region PerformClick

        /// <summary>
        /// <see cref="IVirtualButton.PerformClick"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <param name="buttonText">string representing the text included in the menu item to perform the click on</param>
        public void PerformClick(ref ObjectUri o, string buttonText)
        {
            // verify the button
            object bar = VerifyButtonItem(o, "PerformClick");

            // get the sub items of the button
            bool bSuccess = false;

            // The sub items are collected first. If they cannot be read as a list, the loop is
            // skipped and the call ends in the "nothing clicked" trace.
            System.Collections.IList list;
            if (GetItemsOnTheButton(bar, out list))
            {
                // filter by the text provided on the button
                for (int i = 0; i < list.Count; i++)
                {
                    // get the text
                    object text;
                    // A sub item whose Text cannot be read, or is null, is skipped with a warning,
                    // so one odd entry does not stop the search.
                    if (!Utilities.GetProperty(list[i], null, "Text", out text) || text == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE_FAILED_TO_GET,  new object[] {"PerformClick", "'Text'"});
                        continue;
                    }

                    // see if this is the one we're looking for
                    object result;
                    // The loop never breaks, so every sub item whose Text matches is clicked,
                    // duplicates included. The comparison is object Equals, which for a string
                    // Text is ordinal and case-sensitive, and a null buttonText matches nothing.
                    if (text.Equals(buttonText) && Utilities.InvokeMethod(list[i], null, "RaiseClick", out result))
                    {// must be a button to work
                        bSuccess = true;
                    }
                }
            }

            // Unlike the base PerformClick, finding no match here only traces a warning and
            // returns normally; no exception reaches the caller.
            if (!bSuccess)
            {// nothing clicked - tell caller
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, "DevComponents ButtonItemTranslator.PerformClick: no item found to click");
            }
        }

        #endregion

        #endregion

        #endregion

        #region Private Implementation

        #region VerifyButtonItem

        /// <summary>
        /// Gets the button item for the virtual object, throws if it cannot be found.
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <param name="methodName">method called in</param>
        /// <returns></returns>
        private object VerifyButtonItem(ObjectUri o, string methodName)
        {
            // This resolves the id through the broker exactly as VerifyBaseItem does, but traces
            // with the ButtonItem class name.
            object o1 = Broker.GetObjectFromId(o.Id);
            if (o1 == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET,new object[]{methodName, BUTTON_ITEM_CLASS});
                throw new ArgumentNullException("o");
            }

            return o1;
        }

        #endregion

        #region VirtualInterfaceTypeName

        /// <summary>
        /// <see cref="CVirtualControlTranslator.VirtualInterfaceTypeName"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override string VirtualInterfaceTypeName(object o)
        {
            // The assembly-qualified name of IVirtualButton is returned only when Supports accepts
            // the object; otherwise an empty string is returned.
            return ((Supports(o))) ? "RaltaRix.Virtual.Interfaces.IVirtualButton, RaltaRix.Virtual.Interfaces" : string.Empty;
        }

        #endregion

        #region TargetTypeName

        /// <summary>
        /// <see cref="CVirtualControlTranslator.TargetTypeName"/>
        /// </summary>
        /// <param name="o">virtual object</param>
        /// <returns></returns>
        public override string TargetTypeName(object o)
        {
            // The VirtualButton target type is chosen under the same Supports condition, so it is
            // never reported for an object whose interface name is empty.
            return ((Supports(o))) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualButton, RaltaRix.Adapters.Virtual" : string.Empty;
        }

        #endregion

        #region GetItemsOnTheButton

        /// <summary>
        /// Gets the sub items of a button.
        /// </summary>
        /// <param name="item">dot net button</param>
        /// <param name="items">returned dot net items</param>
        /// <returns></returns>
        private bool GetItemsOnTheButton(object item, out System.Collections.IList items)
        {
            // get the button's subitems
            object result;

            // A missing or null SubItems property sets items to null and returns false, so the
            // caller never iterates.
            if (!Utilities.GetProperty(item, null, "SubItems", out result) || (result == null))
            {
                // failed to retrieve SubItems property - no-op
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET,  new object[]{"GetItemsOnTheButton", "'SubItems'"});
                items = null;
                return false;
            }

            // cast it to an IList
            items = result as System.Collections.IList;
            // The as cast yields null when SubItems is not an IList; the out parameter is then
            // already null, and false is returned.
            if (items == null)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE_FAILED_TO_GET,  new object[] {"GetItemsOnTheButton", "SubItems as IList"});
                return false;
            }

            // True can come back with an empty list. PerformClick then clicks nothing and ends
            // with its warning trace.
            return true;
        }

        #endregion

        #endregion

    }

    #endregion
}
