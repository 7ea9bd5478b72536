/*
 * Wraps a UI Automation element whose control type is Button and exposes it as a virtual button;
 * every behaviour comes from UIAutomationControlWrapper except the element test and the virtual
 * target type name.
 */
using UIAutomationClient;
using NativeUIAutomation = UIAutomationClient;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.Windows;
using Torrovio.Remoting;
using Torrovio.UIAutomation.DialogMonitoring;

namespace Torrovio.UIAutomation.ControlWrappers
{
    class UIAutomationButtonWrapper : UIAutomationControlWrapper, IVirtualButton
    {
        private const string BUTTON_TARGET_TYPE_NAME = "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualButton";

        internal UIAutomationButtonWrapper(IUIAutomationElement element,
            IpcUri parentUri,
            UIAutomationDialogMonitor dialogMonitor,
            IWindowsAdapter adapter)
            : base(element, parentUri, dialogMonitor, adapter) { }

        /// <summary>
        /// Gate used before wrapping; only the live control type is compared, so a Button element
        /// is accepted whatever its class name or framework.
        /// </summary>
        public static bool CanWrapElement(IUIAutomationElement element)
        {
            return element.CurrentControlType == UIA_ControlTypeIds.UIA_ButtonControlTypeId;
        }

        public override string VirtualTargetTypeName => BUTTON_TARGET_TYPE_NAME;

    }
}
