/*
 * Chooses which wrapper class represents a UI Automation element. Dialog elements always get a
 * UIAutomationDialogWrapper built from the element, dialog type, monitor and adapter. Other
 * elements are tested against the specific wrapper types in a fixed order, and the first whose
 * CanWrapElement accepts the element wins. Any element that no specific type accepts gets the
 * general UIAutomationControlWrapper.
 */
using RaltaRix;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using Torrovio.Remoting;
using Torrovio.UIAutomation.ControlWrappers;
using Torrovio.UIAutomation.ControlWrappers.ComboBox;
using Torrovio.UIAutomation.DialogMonitoring;
using System;
using UIAutomationClient;

namespace Torrovio.UIAutomation
{
    internal static class UIAutomationWrapperFactory
    {
        #region Class Constants
        /// <summary>
        /// The string of the class name used for diagnostic purposes
        /// </summary>
        private const string ClassName = "UIAutomationWrapperFactory";
        #endregion Class Constants

        #region Public Methods
        /// <summary>
        /// Given a UIAutomation element, get its corresponding virtual interface for a dialog.
        /// </summary>
        /// <param name="element">UIAutomation element</param>
        /// <param name="targetTypeName">Target type name to use for the integration (eg: OBDropdown)</param>
        /// <param name="dialogMonitor">Dialog monitor responsible for closing the dialog when some conditions are met</param>
        /// <param name="adapter">Adapter.</param>
        /// <returns>Virtual dialog</returns>
        public static UIAutomationDialogWrapper GetVirtualInterfaceForDialogElement(
            IUIAutomationElement element, 
            Type targetTypeName, 
            UIAutomationDialogMonitor dialogMonitor,
            IWindowsAdapter adapter)
        {
            // No check is made here that the element is actually a dialog; the arguments are
            // passed straight to the wrapper.
            return new UIAutomationDialogWrapper(element, targetTypeName, dialogMonitor, adapter);
        }

        /// <summary>
        /// Given a UIAutomation element, get its corresponding virtual interface.
        /// </summary>
        /// <param name="element">UIAutomation element</param>
        /// <param name="parentUri">Uri of the parent</param>
        /// <param name="dialogMonitor">Dialog monitor</param>
        /// <param name="adapter">Adapter.</param>
        /// <returns>Virtual control</returns>
        public static UIAutomationControlWrapper GetVirtualInterfaceForElement(
            IUIAutomationElement element,
            IpcUri parentUri,
            UIAutomationDialogMonitor dialogMonitor,
            IWindowsAdapter adapter)
        {
            // The order of these tests matters: an element accepted by more than one
            // CanWrapElement gets the first matching wrapper, so moving a test changes which class
            // wraps it. Every wrapper receives the same element, parent URI, monitor and adapter.
            if (UIAutomationButtonWrapper.CanWrapElement(element))
            {
                return new UIAutomationButtonWrapper(element, parentUri, dialogMonitor, adapter);
            }
            
            if (UIAutomationLabelWrapper.CanWrapElement(element))
            {
                return new UIAutomationLabelWrapper(element, parentUri, dialogMonitor, adapter);
            }

            if (UIAutomationTextBoxWrapper.CanWrapElement(element))
            {
                return new UIAutomationTextBoxWrapper(element, parentUri, dialogMonitor, adapter);
            }

            if (UIAutomationComboBoxWrapper.CanWrapElement(element))
            {
                return new UIAutomationComboBoxWrapper(element, parentUri, dialogMonitor, adapter);
            }

            if (UIAutomationCheckBoxWrapper.CanWrapElement(element))
            {
                return new UIAutomationCheckBoxWrapper(element, parentUri, dialogMonitor, adapter);
            }

            if (UIAutomationRadioButtonWrapper.CanWrapElement(element))
            {
                return new UIAutomationRadioButtonWrapper(element, parentUri, dialogMonitor, adapter);
            }

            // Otherwise, fallback on the base wrapper class
            return new UIAutomationControlWrapper(element, parentUri, dialogMonitor, adapter);
        }
        #endregion Public Methods
    }
}
