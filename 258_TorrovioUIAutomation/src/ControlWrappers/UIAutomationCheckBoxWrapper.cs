/*
 * Wraps a UI Automation check box so callers can read and set its state as Checked, Unchecked or
 * Indeterminate. Reads map the element's toggle state onto CheckState. Writes are turned into a
 * target toggle state, and the Toggle pattern is invoked until the element reports that state.
 * Toggling gives up after the value stops changing or after two toggles. Between toggles the code
 * sleeps for a delay that is read once from the adapter's advanced configuration and then shared
 * by all instances.
 */
using UIAutomationClient;
using NativeUIAutomation = UIAutomationClient;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Diagnostics;
using Torrovio.Exceptions;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.Windows;
using Torrovio.Remoting;
using System.Runtime.InteropServices;
using Torrovio.UIAutomation.DialogMonitoring;

namespace Torrovio.UIAutomation.ControlWrappers
{
    partial class UIAutomationCheckBoxWrapper : UIAutomationControlWrapper, IVirtualCheckBox
    {
        private const string ClassName = nameof(UIAutomationCheckBoxWrapper);
        private const string CHECKBOX_TARGET_TYPE_NAME = "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualCheckBox";

        internal UIAutomationCheckBoxWrapper(IUIAutomationElement element,
            IpcUri parentUri,
            UIAutomationDialogMonitor dialogMonitor,
            IWindowsAdapter adapter)
            : base(element, parentUri, dialogMonitor, adapter)
        {
        }

        public static bool CanWrapElement(IUIAutomationElement element)
        {
            return element.CurrentControlType == UIA_ControlTypeIds.UIA_CheckBoxControlTypeId;
        }

        public event VirtualEventDelegate CheckedChanged;
        public event VirtualEventDelegate CheckStateChanged;

        /// <summary>
        /// Indeterminate counts as not checked, so only ToggleState_On gives true.
        /// </summary>
        public bool GetChecked(ref ObjectUri o)
        {
            return NativeElement.GetToggleState() == ToggleState.ToggleState_On;
        }

        public void SetChecked(ref ObjectUri o, bool value)
        {
            SetCheckState(ref o, value ? CheckState.Checked : CheckState.Unchecked);
        }

        /// <summary>
        /// Any toggle state other than On or Off, including Indeterminate, comes back as
        /// CheckState.Indeterminate.
        /// </summary>
        public CheckState GetCheckState(ref ObjectUri o)
        {
            var result = NativeElement.GetToggleState();
            if (result == ToggleState.ToggleState_On)
                return CheckState.Checked;
            if (result == ToggleState.ToggleState_Off)
                return CheckState.Unchecked;

            return CheckState.Indeterminate;
        }

        /// <summary>
        /// Starts from Indeterminate and narrows to On or Off, so any CheckState that is neither
        /// Checked nor Unchecked asks for the indeterminate toggle state.
        /// </summary>
        public void SetCheckState(ref ObjectUri o, CheckState value)
        {
            var desiredState = ToggleState.ToggleState_Indeterminate;
            if (value == CheckState.Checked)
                desiredState = ToggleState.ToggleState_On;
            else if (value == CheckState.Unchecked)
                desiredState = ToggleState.ToggleState_Off;

            try
            {
                SetDesiredState(desiredState);
            }
            catch (COMException ex)
            {
                // This one COM error code is rethrown as a BaseApplicationException saying the
                // check box is not enabled, with the wrapper's uri and the original exception
                // attached; every other COMException propagates unchanged.
                if (ex.ErrorCode == -2147220992)
                {
                    throw new BaseApplicationException($"Cannot change check state.  CheckBox {mUri.ToString()} is not enabled.",
                        ex);
                }
                throw;
            }
        }

        public override string VirtualTargetTypeName => CHECKBOX_TARGET_TYPE_NAME;

        /// <summary>
        /// Default pause in milliseconds after each Toggle call, used when no configuration option
        /// overrides it.
        /// </summary>
        public const int AFTER_TOGGLE_DELAY_DEFAULT = 125;
        private const string AFTER_TOGGLE_DELAY_KEY = "UIAutomationAfterToggleDelay";
        /// <summary>
        /// Static, so the value resolved through the first instance's adapter is reused by every
        /// check box wrapper for the rest of the process.
        /// </summary>
        private static int? mAfterToggleDelay = null;
        private int AfterToggleDelay
        {
            get
            {
                if (!mAfterToggleDelay.HasValue)
                {
                    mAfterToggleDelay = GetAfterToggleDelay();
                }

                return mAfterToggleDelay.Value;
            }
        }

        /// <summary>
        /// With no IAdvancedConfigAdapter, or a null option value, the 125 ms default is returned;
        /// a parsed value is logged before being returned.
        /// </summary>
        private int GetAfterToggleDelay()
        {
            const string dMethodName = ClassName + ".GetAfterToggleDelay";

            int timeout = AFTER_TOGGLE_DELAY_DEFAULT;

            if (Adapter is IAdvancedConfigAdapter advConfigAdapter)
            {
                string strTimeout = advConfigAdapter.GetAdvancedConfigOption(AFTER_TOGGLE_DELAY_KEY, false);
                if (strTimeout != null && int.TryParse(strTimeout, out timeout))
                {
                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS, Adapter, null,
                        $"{dMethodName}: Setting timeout using AdvancedConfig option {AFTER_TOGGLE_DELAY_KEY} = {timeout} milliseconds");
                }
            }
            return timeout;
        }

        /// <summary>
        /// Raw method to set the checkbox to a specific state.
        /// </summary>
        /// <param name="desiredState">Desired state.</param>
        private void SetDesiredState(ToggleState desiredState)
        {
            // A missing element or an element without the Toggle pattern ends the call silently,
            // with no error and no state change.
            var toggle = NativeElement?.GetCurrentPattern(UIA_PatternIds.UIA_TogglePatternId) as IUIAutomationTogglePattern;

            if (toggle == null)
            {
                return;
            }

            // The starting state is kept so the loop can tell "nothing changed" apart from
            // "changed, but not to the target".
            var originalState = toggle.CurrentToggleState;
            var currentState = originalState;
            int loopCount = 0;

            // Example: Off to On needs one Toggle; after the sleep the state reads On and the loop
            // condition ends the loop normally.
            while (currentState != desiredState)
            {
                toggle.Toggle();
                loopCount++;

                // On some browsers, the toggle state is not updated
                // immediately and needs some time. Ensure it doesn't loop forever

                System.Threading.Thread.Sleep(AfterToggleDelay);

                currentState = toggle.CurrentToggleState;
                // An unchanged state after a toggle, or a second toggle, stops the loop; the
                // failure is traced only and never thrown, so callers get no signal apart from the
                // trace.
                if (currentState == originalState || loopCount >= 2)
                {
                    string errorMsg = currentState == originalState ?
                        $"Unable to set checkbox to {desiredState}" :
                        $"Unable to set checkbox to {desiredState}, but state has changed from {originalState} to {currentState}";

                    Diagnostic.TraceError(TraceCategory.ADAPTERS, this.Adapter, null, errorMsg);
                    break;
                }
            }
        }

    }
}
