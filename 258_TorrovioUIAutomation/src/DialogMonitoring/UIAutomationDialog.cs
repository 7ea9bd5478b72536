/*
 * Holds a UI Automation element that is a dialog, together with its dialog type and the monitor
 * that handles it, and turns that combination into a virtual target. The constructor rejects a
 * null element and logs a description. CreateTarget later hands the stored element, type and
 * monitor to UIAutomationWrapperFactory and lets the container produce the target. Dispose only
 * clears the element reference, after which ToString falls back to the null-element text.
 */
using Torrovio.UIAutomation.ControlWrappers;
using RaltaRix.Diagnostics;
using System;
using UIAutomationClient;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters;

namespace Torrovio.UIAutomation.DialogMonitoring
{
    /// <summary>
    /// Wrapper around an IUIAutomationElement dialog. In order to create this object a valid IUIAutomationElement dialog must be supplied.
    /// To determine whether a UIA element is a dialog use UIAutomationUtilities class and its associated extensions.
    /// For now non ui automation dialogs are not wrapped into this class, and instead use plain virtual target interfaces.
    /// </summary>
    public class UIAutomationDialog : IDisposable
    {
        private const string ClassName = "UIAutomationDialog";
        /// <summary>
        /// Stored and passed through to the wrapper unchecked, including when it is null.
        /// </summary>
        private readonly Type mDialogType;
        private readonly UIAutomationDialogMonitor mDialogMonitor;
        /// <summary>
        /// Set on the first Dispose so that later calls do nothing.
        /// </summary>
        private bool disposedValue;
        private object mLock = new object();
        #region Properties
        /// <summary>
        /// UIAutomation dialog. This can be formed only of the actual native UIA element supplied is a dialog element (UIA_IsDialogPropertyId
        /// returns true).
        /// </summary>
        public IUIAutomationElement NativeElement
        {
            // The setter is public, so the element can be replaced or cleared after construction;
            // Dispose sets it to null.
            get; set;
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Creates an instance of this class based on the supplied UIAutomation element and its associated txType name.
        /// </summary>
        /// <param name="element">UIA element for a given dialog</param>
        /// <param name="dialogType">Type of dialog - Application Explorer target type. Passed if a corresponding target
        /// was created for f this dialog</param>
        /// <param name="dialogMonitor">Monitor that porocesses this dialog instance to determine when to close the dialog</param>
        internal UIAutomationDialog(IUIAutomationElement element, Type dialogType, UIAutomationDialogMonitor dialogMonitor)
        {
            string methodName = ClassName + ".UIAutomationDialog";
            if (element == null)
            {
                throw new ArgumentNullException(nameof(element));
            }

            
            // GetElementDescription catches its own errors, so building the log text cannot abort
            // construction.
            Diagnostic.TraceInfo(TraceCategory.ADAPTERS,
                methodName + ": Creating dialog using element " + UIAutomationUtilities.GetElementDescription(element));

            this.NativeElement = element;
            mDialogType = dialogType;
            mDialogMonitor = dialogMonitor;
        }
        #endregion Constructors

        #region Private Methods
        public override string ToString()
        {
            // After Dispose the element is null and this returns "(null element)".
            return UIAutomationUtilities.GetElementDescription(NativeElement);
        }
        #endregion Private Methods

        /// <summary>
        /// Creates a target with top level dialog target using supplied container as its parent.
        /// </summary>
        /// <param name="container">Container to use as the test object's parent</param> 
        /// <returns>ITarget object associated with this UIAutomation dialog</returns>
        public ITarget CreateTarget(VirtualControlContainer container)
        {
            // The container is cast to Window to reach its Adapter, so a container that is not a
            // Window throws InvalidCastException here.
            var controlWrapper = UIAutomationWrapperFactory.GetVirtualInterfaceForDialogElement(this.NativeElement, mDialogType, mDialogMonitor, ((Window)container).Adapter);
            // The same wrapper object fills both parameters of the container call.
            return container.GetVirtualTargetForLocalVirtualInterface(controlWrapper, controlWrapper);
        }
        #region IDisposable Support

        /// <summary>
        /// Dispose method to dispose instance.
        /// </summary>
        /// <param name="disposing"> </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Only the managed reference is dropped; the COM element is not released here,
                    // and no finalizer calls Dispose(false).
                    this.NativeElement = null;
                }
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
