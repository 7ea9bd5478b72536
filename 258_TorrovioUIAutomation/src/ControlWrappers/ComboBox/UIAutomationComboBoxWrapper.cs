/*
 * Exposes a UI Automation combo box through the virtual combo box interface, reading and changing
 * its items by actually opening the drop-down. Every query builds a handler from
 * UIAutomationComboBoxHandler and passes it to GetAndIterateList, which opens the list through the
 * helper, walks its items and closes the drop-down again; the query then reads the handler's
 * result. ItemsPopulatedTimeout and AfterCollapseDelay, both in milliseconds, govern the wait for
 * the list and the pauses after closing it.
 */
using System;
using System.Linq;
using RaltaRix.Adapters.Windows;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;
using Torrovio.UIAutomation.DialogMonitoring;
using UIA = UIAutomationClient;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters;
using System.Threading;

namespace Torrovio.UIAutomation.ControlWrappers.ComboBox
{
    using Common = Torrovio.UIAutomation; // inside the namespace, so that Common is not Torrovio.Common
    internal class UIAutomationComboBoxWrapper : UIAutomationControlWrapper, IVirtualComboBox, IComboBoxDynamicData
    {
        #region Constants

        const string COMBOBOX_TARGET_TYPE_NAME = "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualComboBoxDynamic";
        const string ClassName = "UIAutomationComboBoxWrapper";

        #endregion

        #region Constructors

        internal UIAutomationComboBoxWrapper(UIA.IUIAutomationElement element,
                                             IpcUri parentUri,
                                             UIAutomationDialogMonitor dialogMonitor,
                                             IWindowsAdapter adapter)
            : base(element, parentUri, dialogMonitor, adapter)
        {
        }

        #endregion

        #region Public Static

        #region Wrapper Creation

        /// <summary>
        /// Accepts a native combo box or the group-shaped control that the helper recognises.
        /// </summary>
        public static bool CanWrapElement(UIA.IUIAutomationElement element)
        {
            return element.CurrentControlType == UIA.UIA_ControlTypeIds.UIA_ComboBoxControlTypeId ||
                   UIAutomationComboBoxHelper.IsSpecialComboBox(element);
        }

        #endregion

        #endregion

        #region UIAutomationControlWrapper Implementation

        public override string VirtualTargetTypeName
        {
            get { return COMBOBOX_TARGET_TYPE_NAME; }
        }

        public override string GetName(ref ObjectUri o)
        {
            string name = base.GetName(ref o);
            // When the control has no name of its own, the nearest earlier sibling that the label
            // wrapper accepts supplies it, searching backwards past any non-label siblings.
            if (string.IsNullOrEmpty(name))
            {
                UIA.IUIAutomationTreeWalker treeWalker = Common.UIAutomationUtilities.UIAutomation.ControlViewWalker;
                UIA.IUIAutomationElement previousSibling = treeWalker.GetPreviousSiblingElement(NativeElement);
                while (previousSibling != null)
                {
                    if (UIAutomationLabelWrapper.CanWrapElement(previousSibling))
                    {
                        name = previousSibling.CurrentName;
                        break;
                    }
                    previousSibling = treeWalker.GetPreviousSiblingElement(previousSibling);
                }
            }
            return name;
        }

        public override IVirtualControl[] GetUntrackedChildControls(ref ObjectUri o)
        {
            // The group-shaped variant reports no child controls, so its inner button and text are
            // not exposed as separate controls; null is returned rather than an empty array.
            if (!UIAutomationComboBoxHelper.IsSpecialComboBox(NativeElement))
                return base.GetUntrackedChildControls(ref o);
            return null;
        }

        #endregion

        #region IVirtualComboBox Implementation

        public event VirtualEventDelegate SelectedIndexChanged;

        /// <summary>
        /// Each call opens and closes the drop-down, so the count reflects the items present while
        /// the list was open.
        /// </summary>
        public int GetCount(ref ObjectUri o)
        {
            UIAutomationComboBoxHandler.GetCountHandler handler = new UIAutomationComboBoxHandler.GetCountHandler();
            GetAndIterateList(handler);
            return handler.Count;
        }

        public string[] GetItems(ref ObjectUri o)
        {
            UIAutomationComboBoxHandler.GetItemsHandler handler = new UIAutomationComboBoxHandler.GetItemsHandler();
            GetAndIterateList(handler);
            return handler.Items.ToArray();
        }

        public int GetSelectedIndex(ref ObjectUri o)
        {
            UIAutomationComboBoxHandler.GetSelectedIndexHandler handler = new UIAutomationComboBoxHandler.GetSelectedIndexHandler();
            GetAndIterateList(handler);
            return handler.SelectedIndex;
        }

        public void SetSelectedIndex(ref ObjectUri o, int selectIndex)
        {
            // Negative indexes are rejected before the drop-down is opened.
            if (selectIndex < 0)
            {
                throw new ArgumentOutOfRangeException("index", selectIndex, "Index is out of range.");
            }
            UIAutomationComboBoxHandler.SetSelectedIndexHandler handler = new UIAutomationComboBoxHandler.SetSelectedIndexHandler(selectIndex);
            int maxIndex = GetAndIterateList(handler);
            // The range check happens after the walk: with items 0 to 2 and selectIndex 5 the walk
            // ends at 2, so 5 > 2 throws, while selectIndex 1 stops the walk at 1 and passes. An
            // empty list returns -1 and raises nothing.
            if (maxIndex > -1 && selectIndex > maxIndex)
            {
                throw new ArgumentOutOfRangeException("index", selectIndex, "Index is out of range.");
            }
        }

        /// <summary>
        /// Milliseconds passed to the helper as the wait for the list to appear after the click.
        /// </summary>
        public int ItemsPopulatedTimeout { get; set; }
        /// <summary>
        /// Milliseconds slept after each collapse, expand or closing invoke.
        /// </summary>
        public int AfterCollapseDelay { get; set; }
        #endregion

        #region Private methods

        /// <summary>
        /// Returns the walk's last index from HandleListItems, or -1 when no list element was
        /// obtained; a timeout in the helper surfaces as its ApplicationException instead.
        /// </summary>
        int GetAndIterateList(UIAutomationComboBoxHandler.IItemHandler itemHandler)
        {
            int maxIndex = -1;
            UIA.IUIAutomationElement listElement = UIAutomationComboBoxHelper.WaitForListControl(NativeElement, ItemsPopulatedTimeout);
            if (listElement != null)
            {
                maxIndex = UIAutomationComboBoxHandler.HandleListItems(listElement, itemHandler);
                // Closing uses the expand/collapse pattern when the control offers it; otherwise a
                // second invoke of the control toggles the drop-down shut.
                UIA.IUIAutomationExpandCollapsePattern expandCollapsePattern = NativeElement.GetCurrentPattern(UIA.UIA_PatternIds.UIA_ExpandCollapsePatternId) as UIA.IUIAutomationExpandCollapsePattern;
                if (expandCollapsePattern != null)
                {
                    expandCollapsePattern.Collapse();
                    Thread.Sleep(AfterCollapseDelay);
                    // If the state still reads Expanded after the collapse and delay, Expand is
                    // called and a further delay is given.
                    if (expandCollapsePattern.CurrentExpandCollapseState == UIA.ExpandCollapseState.ExpandCollapseState_Expanded)
                    {
                        expandCollapsePattern.Expand();
                        Thread.Sleep(AfterCollapseDelay);
                    }
                }
                else
                {
                    UIA.IUIAutomationInvokePattern invokePattern = NativeElement.GetCurrentPattern(UIA.UIA_PatternIds.UIA_InvokePatternId) as UIA.IUIAutomationInvokePattern;
                    if (invokePattern != null)
                    {
                        bool invokeNeeded = true;
                        UIAutomationComboBoxHandler.SetSelectedIndexHandler setIndexHandler = itemHandler as UIAutomationComboBoxHandler.SetSelectedIndexHandler;
                        if (setIndexHandler != null && setIndexHandler.IndexSelected)
                        {
                            // if MS DropDown with SetSelectedIndex, the second invoke command will select nothing.
                            invokeNeeded = false;
                        }
                        if (invokeNeeded)
                        {
                            invokePattern.Invoke();
                            Thread.Sleep(AfterCollapseDelay);
                        }
                    }
                }
            }
            return maxIndex;
        }
        #endregion
    }
}
