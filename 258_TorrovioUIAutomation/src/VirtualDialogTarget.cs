/*
 * Abstract base for virtual controls that stand for a top-level UI Automation dialog.
 * InitializeDialog stores the native element and caches its runtime ID as a string.
 * SkipHierarchyLevel lets subclasses mark a level of the UI Automation tree to leave out, and
 * returns false unless overridden.
 */
using UIAutomationClient;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Virtual.Interfaces;

namespace Torrovio.UIAutomation
{
    /// <summary>
    /// Defines a <see cref="VirtualControl"/> that is available at top level for a given virtualized control or for use by
    /// <see cref="VirtualTargetFactory"/> as a return type for a call to create a virtual target. All dialogs inherit from this class
    /// and as such any implementation of a native empty virtual control can override <see cref="SkipHierarchyLevel"/> to customize how the UIA object hierarchy
    /// is to be created.
    /// </summary>
    public abstract class VirtualDialogTarget : VirtualControl
    {
        #region Public Properties

        /// <summary>
        /// The underlying UIA element that this virtual target wraps
        /// </summary>
        public IUIAutomationElement NativeElement { get; set; }

        /// <summary>
        /// Runtime id of underlying <see cref="UIAutomationClient.IUIAutomationElement" /> that this target wraps.
        /// </summary>
        public string CachedRuntimeId { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Initialize the dialog using the supplied native element
        /// </summary>
        /// <param name="nativeElement">Underlying native element used to initialize this target</param>
        public virtual void InitializeDialog(IUIAutomationElement nativeElement)
        {
            // The element is stored before the runtime ID is read, so if GetRuntimeId throws,
            // NativeElement is already set but CachedRuntimeId is unchanged.
            NativeElement = nativeElement;

            // The ID is cached as text, for example {42, 1234} becomes "[2A,4D2]", so it stays
            // available even if the element later goes away.
            CachedRuntimeId = UIAutomationUtilities.RuntimeIdToString(nativeElement.GetRuntimeId());
        }
        /// <summary>
        /// Need to override this method to indicate what level of the UIA tree to skip during WS creation - Return false by default.
        /// </summary>
        public virtual bool SkipHierarchyLevel(IVirtualControl potentialTargetWrapper)
        {
            // Returning false keeps every level of the tree unless a subclass overrides this.
            return false;
        }
        #endregion
    }
}
