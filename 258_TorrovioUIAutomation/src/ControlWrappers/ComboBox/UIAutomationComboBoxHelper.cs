/*
 * Opens a combo box's drop-down and captures the list element it shows, by clicking the control
 * and waiting for a focus-changed notification that lands on a list or a list item. The static
 * fields carry that handshake between WaitForListControl on the calling thread and
 * OnFocusChangedEvent on the notification thread, and a lock lets only one caller use them at a
 * time. It also recognises a group-shaped control, a group holding one button that holds one text
 * element, as a combo box.
 */
using System;
using System.Linq;
using System.Threading;
using RaltaRix.Adapters.Windows;
using UIA = UIAutomationClient;
using Torrovio.UIAutomation.EventHandlers;
using Torrovio.UIAutomation.DialogMonitoring;
using RaltaRix.Diagnostics;
using Torrovio.UIAutomation.ControlWrappers;

namespace Torrovio.UIAutomation.ControlWrappers.ComboBox
{
    using Common = Torrovio.UIAutomation; // inside the namespace, so that Common is not Torrovio.Common
    internal static class UIAutomationComboBoxHelper
    {
        #region Constants

        const string ClassName = "UIAutomationComboBoxHelper";

        #endregion

        #region combo box list creation handling

        /// <summary>
        /// Handle special combobox types
        /// </summary>
        public static bool IsSpecialComboBox(UIA.IUIAutomationElement element)
        {
            // Matches only the exact shape Group, then a single Button, then a single Text; any
            // extra sibling at either level, or a different control type, leaves the result false.
            bool isSpecial = false;
            if (element.CurrentControlType == UIA.UIA_ControlTypeIds.UIA_GroupControlTypeId)
            {
                UIA.IUIAutomationTreeWalker walker = Common.UIAutomationUtilities.UIAutomation.ControlViewWalker;
                UIA.IUIAutomationElement child1 = walker.GetFirstChildElement(element);
                if (child1 != null && child1.CurrentControlType == UIA.UIA_ControlTypeIds.UIA_ButtonControlTypeId)
                {
                    if (walker.GetNextSiblingElement(child1) == null)
                    {
                        UIA.IUIAutomationElement child2 = walker.GetFirstChildElement(child1);
                        if (child2 != null && child2.CurrentControlType == UIA.UIA_ControlTypeIds.UIA_TextControlTypeId)
                        {
                            isSpecial = walker.GetNextSiblingElement(child2) == null;
                        }
                    }
                }
            }
            return isSpecial;
        }

        /// <summary>
        /// Starts signalled so focus events arriving while no caller is waiting are ignored; it is
        /// reset only for the span of a wait.
        /// </summary>
        static ManualResetEvent sListCreated = new ManualResetEvent(true);
        static UIA.IUIAutomationElement sListElement = null;
        static object sListLock = new object();

        public static UIA.IUIAutomationElement WaitForListControl(UIA.IUIAutomationElement nativeElement, int itemsPopulatedTimeout)
        {
            const string methodName = ClassName + ".WaitForListControl";
            // Callers are serialised because the event and list field are static, and a second
            // caller would reset them in the middle of a wait.
            lock (sListLock)
            {
                // Handle for list event notifications while waiting.
                FocusChangedEventHandler focusChanged = SingletonEventHandler<FocusChangedEventHandler>.GetInstance();
                focusChanged.EventFired += OnFocusChangedEvent;
                try
                {
                    // Generate list from combo box.
                    GenerateListFromComboBox(nativeElement, itemsPopulatedTimeout);

                    // Check if any children present and retry if not. Seems to fail on first try occasionally.
                    UIA.IUIAutomationElement itemElement = Common.UIAutomationUtilities.UIAutomation.ControlViewWalker.GetFirstChildElement(sListElement);
                    // If the retry also finds no children, the list element is still returned and
                    // the caller simply walks an empty list.
                    if (itemElement == null)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, $"{methodName}: Retry expanding combo box since no children found for list {Common.UIAutomationUtilities.GetElementDescription(nativeElement)}");
                        GenerateListFromComboBox(nativeElement, itemsPopulatedTimeout);
                    }
                }
                finally
                {
                    focusChanged.EventFired -= OnFocusChangedEvent;
                }
            }
            return sListElement;
        }

        static void OnFocusChangedEvent(UIA.IUIAutomationElement element, EventHandlerEventArgs eventArgs)
        {
            // A zero timeout only tests the event: once the list is captured, or when no wait is
            // in progress, later focus changes cannot overwrite sListElement.
            if (!sListCreated.WaitOne(0))
            {
                try
                {
                    // Any failure while reading the element is swallowed and leaves the event
                    // unsignalled, so the wait continues until another focus change or the
                    // timeout.
                    if (element.CurrentControlType == UIA.UIA_ControlTypeIds.UIA_ListControlTypeId)
                    {
                        sListElement = element;
                        sListCreated.Set();
                    }
                    else if (element.CurrentControlType == UIA.UIA_ControlTypeIds.UIA_ListItemControlTypeId)
                    {
                        // Focus may land on an item rather than on the list itself, so the item's
                        // control-view parent is taken as the list.
                        sListElement = Common.UIAutomationUtilities.UIAutomation.ControlViewWalker.GetParentElement(element);
                        sListCreated.Set();
                    }
                }
                catch
                {
                }
            }
        }

        static void GenerateListFromComboBox(UIA.IUIAutomationElement nativeElement, int listCreatedTimeout)
        {
            const string methodName = ClassName + ".GenerateListFromComboBox";

            // The field is cleared and the event reset before the click, so the focus change
            // caused by the click is the one that gets captured.
            sListElement = null;
            sListCreated.Reset();
            UIAutomationControlWrapper.ClickControl(nativeElement);
            if (!sListCreated.WaitOne(listCreatedTimeout))
            {
                // On timeout the event is set again so stray focus events stop being handled
                // before the exception reaches the caller.
                sListCreated.Set();
                string message = $"Timed out waiting {listCreatedTimeout} milliseconds for list {Common.UIAutomationUtilities.GetElementDescription(nativeElement)}";
                Diagnostic.TraceError(TraceCategory.ADAPTERS, $"{methodName}: {message}");
                throw new ApplicationException(message);
            }
        }

        #endregion
    }
}
