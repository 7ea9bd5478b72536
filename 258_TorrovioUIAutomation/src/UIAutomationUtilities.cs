/*
 * Static helpers over the UI Automation COM client, used by the rest of the library. A single
 * lazily created IUIAutomation instance backs every tree walk and event registration. The helpers
 * use its control-view walker to move up from an element to its ancestors or to its top-level
 * window handle. Other methods format elements and runtime IDs for logs, map control type IDs to
 * names, and read or act on an element through its Invoke, Value, SelectionItem and Toggle
 * patterns. Most helpers quietly return a default for a null element or a missing pattern instead
 * of throwing.
 */
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using UIAutomationClient;

namespace Torrovio.UIAutomation
{
    public static class UIAutomationUtilities
    {
        //Container to hold mapping of ControlType Ids to human readable strings for debugging purposes
        private static readonly Lazy<Dictionary<int, string>> sControlTypes = new Lazy<Dictionary<int, string>>(() =>
        {
            // Built once, on first use, by reflecting over the fields of UIA_ControlTypeIds; the
            // default Lazy mode lets only one thread run this factory.
            Dictionary<int, string> controlTypeIdToTypeName = new Dictionary<int, string>();
            foreach (var prop in typeof(UIA_ControlTypeIds).GetFields())
            {
                try
                {
                    // Example: a field named UIA_ButtonControlTypeId maps its value to
                    // "UIA_Button". A field whose value cannot be cast to int is skipped by the
                    // empty catch, and a repeated value keeps the name of the later field.
                    controlTypeIdToTypeName[(int)prop.GetValue(null)] = prop.Name.Replace("ControlTypeId", "");
                }
                catch { }
            }
            return controlTypeIdToTypeName;
        });
        /// <summary>
        /// Class function used to determine if an automation element meets certain criteria.
        /// </summary>
        /// <param name="element">IUIAutomationElement element to be tested against supplied criteria.</param>
        /// <returns></returns>
        public delegate bool TestAutomationElementDelegate(IUIAutomationElement element);
        private const string ClassName = "UIAutomationUtilities";
        #region Properties
        /// <summary>
        /// Returns the singleton UI Automation instance
        /// </summary>
        public static IUIAutomation UIAutomation
        {
            get
            {
                // All callers share this one instance, including the event handlers that add
                // native handlers and later remove them; the lock ensures two threads never each
                // create one.
                lock (sLock)
                {
                    if (sUIAutomation == null)
                    {
                        // Created on first access rather than when the class loads.
                        sUIAutomation = new CUIAutomationClass();
                    }
                    return sUIAutomation;
                }
            }
        }
        #endregion Properties

        #region Public Methods
        /// <summary>
        /// Returns the native window handle of the given element
        /// </summary>
        /// <param name="element">Element to get window handle for</param>
        public static IntPtr GetElementNativeHandle(IUIAutomationElement element)
        {
            // Stays zero when the element is null, has no window of its own, or the property read
            // throws.
            IntPtr hwnd = IntPtr.Zero;

            try
            {
                // NOTE: Calling the unmanaged IUIAutomationElement::get_CurrentNativeWindowHandle
                // method to get the native window handle is much more lightweight than calling the
                // managed System.Windows.Automation.AutomationElement.Current.NativeWindowHandle
                // property (which internally will get a System.Windows.Automation.AutomationProperty
                // object and call its get_Current() method that will then
                // do the same work of calling IUIAutomationElement::get_CurrentPropertyValue method
                // to retrieve the specified property before it can finally call the unmanaged
                // IUIAutomationElement::get_CurrentNativeWindowHandle method to get the native
                // window handle).
                if (element != null)
                {
                    hwnd = element.CurrentNativeWindowHandle;
                }
            }
            catch
            {
            }

            return hwnd;
        }

        /// <summary>
        /// Gets a string description of the specified element
        /// </summary>
        /// <param name="element">Element to get description of</param>
        public static string GetElementDescription(this IUIAutomationElement element)
        {
            string description = string.Empty;

            // Every failure is caught, so this method never throws and can be used freely in
            // logging and error paths.
            try
            {
                if (element == null)
                {
                    description = "(null element)";
                }
                else
                {
                    string automationIdText = string.Empty;
                    // Elements without a window of their own fall back to the top-level window
                    // found by walking up the tree.
                    IntPtr hwnd = GetElementNativeHandle(element);
                    if (hwnd == IntPtr.Zero)
                    {
                        hwnd = GetToplevelWindowHwnd(element);
                    }
                    if (hwnd != IntPtr.Zero)
                    {
                        // automationIdText receives the handle as eight hex digits, for example
                        // 0x1A2B becomes ", HWND=0x00001A2B"; when no handle is found it stays
                        // empty.
                        automationIdText = $", HWND=0x{hwnd.ToInt32():X8}";
                    }
                    // Each Current property reads the element's live state rather than a cache, so
                    // this can fail if the element has gone away; the catch below then replaces
                    // the whole description.
                    description = $"[name={element.CurrentName}, className={element.CurrentClassName}, " +
                                  $"controlType={element.CurrentLocalizedControlType}, " +
                                  $"runtimeId={RuntimeIdToString(element.GetRuntimeId())}{automationIdText}]";
                }
            }
            catch (Exception exception)
            {
                // Only the exception's type name is kept, for example
                // "System.Runtime.InteropServices.COMException".
                description = $"{exception.GetType()}";
            }

            return description;
        }

        /// <summary>
        /// Formats each entry in hex, separated by commas and wrapped in brackets: {42, 1234}
        /// becomes "[2A,4D2]". Both a null array and an empty one give "[]".
        /// </summary>
        public static string RuntimeIdToString(this Array runtimeId)
        {
            if (runtimeId == null)
            {
                return "[]";
            }

            StringBuilder info = new StringBuilder();
            foreach (var runtimeIdValue in runtimeId)
            {
                // The comma goes before every value except the first, so no trailing separator
                // appears.
                if (info.Length > 0)
                {
                    info.Append(",");
                }

                info.Append($"{runtimeIdValue:X}");
            }

            return "[" + info.ToString() + "]";
        }

        /// <summary>
        /// Locates an ancestor element based on supplied criteria.
        /// </summary>
        /// <param name="element">Element to find ancestor for</param>
        /// <param name="maxAncestorSearchLevels">Maximum ancestor levels to go up in the automation
        ///                                       tree of controls in search of desired ancestor.</param>
        /// <param name="testAutomationElement">Test function for determining if an automation element
        ///                                     meets criteria of an ancestor.</param>
        /// <returns></returns>
        public static IUIAutomationElement FindAncestor(
            IUIAutomationElement element,
            int maxAncestorSearchLevels,
            TestAutomationElementDelegate testAutomationElement)
        {
            // A limit of 0 or less is rejected before any tree walk starts.
            if (maxAncestorSearchLevels <= 0)
            {
                throw new ArgumentOutOfRangeException(
                    $"The maximum number of search levels {maxAncestorSearchLevels} must be > 0");
            }

            // The search starts at the parent, so the element itself is never tested. Only the
            // control view is walked, so ancestors outside that view are passed over.
            IUIAutomationElement ancestor = UIAutomation.ControlViewWalker.GetParentElement(element);
            while (ancestor != null)
            {
                bool foundAncestor = testAutomationElement(ancestor);
                if (foundAncestor)
                {
                    return ancestor;
                }

                // Example: with a limit of 2 the parent and the grandparent are tested; the count
                // then reaches 0 and the loop stops without reading a third level. The loop also
                // ends when the walker returns null at the root.
                maxAncestorSearchLevels--;
                if (maxAncestorSearchLevels <= 0)
                {
                    break;
                }
                ancestor = UIAutomation.ControlViewWalker.GetParentElement(ancestor);
            }

            // Null means no tested ancestor matched within the limit.
            return null;
        }

        /// <summary>
        /// Locates the ancestor that meets certain criteria.
        /// </summary>
        /// <param name="element">Element to find ancestor for</param>
        /// <param name="testAutomationElement">Delegate method to use for determining if a control
        ///                                     meets criteria of an ancestor.</param>
        /// <returns></returns>
        public static IUIAutomationElement FindAncestor(
            IUIAutomationElement element,
            TestAutomationElementDelegate testAutomationElement)
        {
            // Int32.MaxValue makes the limit practically unbounded, so the walk runs until a match
            // or the root.
            return FindAncestor(element, Int32.MaxValue, testAutomationElement);
        }

        /// <summary>
        /// Gets the top level window handle of a child window handle. For example, if user supplies a button on a dialog
        /// this method will return the window handle of the dialog.
        /// </summary>
        /// <param name="childElement">Child control to get top level handle for</param>
        /// <returns></returns>
        public static IntPtr GetToplevelWindowHwnd(this IUIAutomationElement childElement)
        {
            IntPtr hwndTopLevelWindow = IntPtr.Zero;
            // The desktop handle marks where the upward walk stops; the desktop's own handle is
            // never returned.
            IntPtr hwndDesktop = User.GetDesktopWindow();

            // We call IUIAutomationElement::GetTreeWalker method to get back an IUIAutomationTreeWalker
            // instance, and then call its GetParentElement method over and over to walk up the Automation
            // element tree until we hit the top element (desktop window) which has no parent. We look at 
            // the last non-zero native window handle of all elements in the parent chain as the top level
            // window that owns the given control.
            IUIAutomationElement automationElement = childElement;

            while (automationElement != null)
            {
                // A failed handle read skips only this element, and the walk still moves up to its
                // parent.
                try
                {
                    // NOTE: Calling the unmanaged IUIAutomationElement::get_CurrentNativeWindowHandle
                    // method to get the native window handle is much more lightweight than calling
                    // the managed System.Windows.Automation.AutomationElement.Current.NativeWindowHandle
                    // property (which internally will get a System.Windows.Automation.AutomationProperty
                    // object and call its get_Current() method that will then do the same work of calling
                    // IUIAutomationElement::get_CurrentPropertyValue method to retrieve the specified
                    // property before it can finally call the unmanaged IUIAutomationElement::get_
                    // CurrentNativeWindowHandle method to get the native window handle).
                    IntPtr hwnd = automationElement.CurrentNativeWindowHandle;
                    if (hwnd == hwndDesktop)
                    {
                        // "Break" according to this rule: "To walk the complete tree of Automation 
                        // elements, you must start with the desktop element and recursively find the
                        // first child using FirstChild, and then continue on to each of the siblings
                        // of that first child by calling GetNextSibling."
                        //
                        // REF: http://msdn.microsoft.com/en-us/library/windows/desktop/ee671415(v=vs.85).aspx
                        break;
                    }

                    // Example: a button with handle 0x100 inside a dialog with handle 0x200, below
                    // the desktop, returns 0x200. Elements reporting 0 keep the earlier handle,
                    // and if the child itself is the desktop the result is zero.
                    if (hwnd != IntPtr.Zero)
                    {
                        hwndTopLevelWindow = hwnd;
                    }
                }
                catch
                {
                }

                // Move up the automation element tree...
                try
                {
                    automationElement = UIAutomation.ControlViewWalker.GetParentElement(automationElement);
                }
                catch (Exception)
                {
                    // If we hit a problem getting the parent automation element, we are done!
                    break;
                }
            }

            return hwndTopLevelWindow;
        }

        /// <summary>
        /// Invokes an action on the supplied control
        /// </summary>
        /// <param name="element">Control to invoke</param>
        public static void Invoke(IUIAutomationElement element)
        {
            // A null element or a missing Invoke pattern makes this a silent no-op, and the caller
            // cannot tell which happened.
            if (element != null)
            {
                IUIAutomationInvokePattern invokePattern = element.GetCurrentPattern(UIA_PatternIds.UIA_InvokePatternId)
                    as IUIAutomationInvokePattern;
                if (invokePattern != null)
                {
                    invokePattern.Invoke();
                }
            }
        }

        /// <summary>
        /// Sets text on the supplied element. This will throw if element does not support setting text.
        /// </summary>
        /// <param name="element">Element to set text for</param>
        /// <param name="text">Text to set on element</param>
        public static void SetText(IUIAutomationElement element, string text)
        {
            if (element != null)
            {
                // Without the Value pattern nothing happens; any exception can only come from
                // SetValue itself.
                IUIAutomationValuePattern valuePattern = element.GetCurrentPattern(UIA_PatternIds.UIA_ValuePatternId)
                    as IUIAutomationValuePattern;
                if (valuePattern != null)
                {
                    valuePattern.SetValue(text);
                }
            }
        }

        /// <summary>
        /// Gets the text value of the given element, or string.Empty if the supplied element does
        /// not support the concept of text
        /// </summary>
        /// <param name="element">Element to get text for</param>
        public static string GetText(IUIAutomationElement element)
        {
            if (element != null)
            {
                IUIAutomationValuePattern valuePattern = element.GetCurrentPattern(UIA_PatternIds.UIA_ValuePatternId)
                    as IUIAutomationValuePattern;
                if (valuePattern != null)
                {
                    return valuePattern.CurrentValue;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Given an IUIAutomationElement, returns the Control Type Name.
        /// For eg: returns ButtonControl if button, EditControl if textbox
        /// </summary>
        public static string GetControlTypeNameFromId(IUIAutomationElement element)
        {
            // The element must not be null, because its control type is read directly. An ID
            // missing from the map yields null instead of a name.
            int controlTypeId = element.CurrentControlType;
            sControlTypes.Value.TryGetValue(controlTypeId, out string controlTypeName);
            return controlTypeName;
        }

        /// <summary>
        /// Determines whether the supplied element is selected
        /// </summary>
        /// <param name="element">Element to check whether is selected</param>
        public static bool IsSelected(IUIAutomationElement element)
        {
            // A null element or a missing SelectionItem pattern returns false, so "not selectable"
            // and "not selected" look the same to the caller.
            if (element != null)
            {
                IUIAutomationSelectionItemPattern selectionPattern =
                    element.GetCurrentPattern(UIA_PatternIds.UIA_SelectionItemPatternId)
                    as IUIAutomationSelectionItemPattern;
                if (selectionPattern != null)
                {
                    return selectionPattern.CurrentIsSelected != 0; //  != 0 because its not boolean
                }
            }

            return false;
        }

        /// <summary>
        /// Select the supplied control
        /// </summary>
        /// <param name="element">Element to select</param>
        public static void Select(IUIAutomationElement element)
        {
            // A null element or a missing SelectionItem pattern does nothing.
            if (element != null)
            {
                IUIAutomationSelectionItemPattern selectionPattern =
                    element.GetCurrentPattern(UIA_PatternIds.UIA_SelectionItemPatternId)
                    as IUIAutomationSelectionItemPattern;
                if (selectionPattern != null)
                {
                    selectionPattern.Select();
                }
            }
        }

        /// <summary>
        /// Retrieves the toggle state of the supplied element. Returns ToggleState_Off if supplied
        /// element does not support the concept of toggle state.
        /// </summary>
        /// <param name="element">Element to retrieve toggle state for</param>
        public static ToggleState GetToggleState(this IUIAutomationElement element)
        {
            // Off is also the fallback, so a caller cannot tell an unsupported element from one
            // that is switched off.
            if (element != null)
            {
                IUIAutomationTogglePattern togglePattern =
                    element.GetCurrentPattern(UIA_PatternIds.UIA_TogglePatternId) as IUIAutomationTogglePattern;
                if (togglePattern != null)
                {
                    return togglePattern.CurrentToggleState;
                }
            }

            return ToggleState.ToggleState_Off;
        }

        /// <summary>
        /// Toggles the supplied element. This will throw if the element does not support toggling.
        /// </summary>
        /// <param name="element">Element to toggle</param>
        public static void Toggle(IUIAutomationElement element)
        {
            // A null element or a missing Toggle pattern does nothing here; any exception can only
            // come from Toggle itself.
            if (element != null)
            {
                IUIAutomationTogglePattern togglePattern =
                    element.GetCurrentPattern(UIA_PatternIds.UIA_TogglePatternId) as IUIAutomationTogglePattern;
                if (togglePattern != null)
                {
                    togglePattern.Toggle();
                }
            }
        }

        /// <summary>
        /// Determines whether the supplied element is a dialog
        /// </summary>
        /// <param name="element">Element to check</param>
        public static bool IsDialog(IUIAutomationElement element)
        {
            // A null element returns false before any UI Automation call is made.
            if (element == null)
            {
                return false;
            }

            return (bool)element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_IsDialogPropertyId);
        }

        /// <summary>
        /// Determines whether supplied element exists. The best way to determine this is to attempt to access the 
        /// bounding rectangle. An element can exist if it has a zero width and height.
        /// </summary>
        /// <param name="element">Element to check</param>
        /// <returns></returns>
        public static bool ElementExists(this IUIAutomationElement element)
        {
            // Assume that element does exist
            bool elementExists = true;
            try
            {
                tagRECT rect = element.CurrentBoundingRectangle;
                // Only a rectangle of all zeros counts as missing: a zero-size element away from
                // the origin, such as (10,10,10,10), still exists.
                if (rect.left == 0 && rect.top == 0 && rect.right == 0 && rect.bottom == 0)
                {
                    elementExists = false;
                }
            }
            // An "element not available" error means the element no longer exists; any other
            // error leaves the element assumed to exist.
            catch (COMException e)
            {
                if (e.ErrorCode == unchecked((int)0x80040201))
                {
                    elementExists = false;
                }
            }
            catch (Exception)
            {
                // Ignore
            }

            return elementExists;
        }
        #endregion

        #region Private / Internal
        /// <summary>
        /// Singleton UI Automation instance
        /// </summary>
        private static IUIAutomation sUIAutomation;

        /// <summary>
        /// Lock object for locking on statics within class
        /// </summary>
        private static readonly object sLock = new object();
        #endregion
    }
}
