/*
 * Walks the direct children of a combo box's list element in control-view order and passes each
 * one, with its zero-based position, to a pluggable item handler. Each handler keeps its own
 * result (a count, the item names, the selected position, or whether a click was made) and returns
 * false to stop the walk early. The caller creates a fresh handler, passes it to HandleListItems,
 * then reads the handler's property afterwards. HandleListItems returns the last index visited, or
 * -1 when the list has no children.
 */
using System.Collections.Generic;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Adapters.Windows;
using UIA = UIAutomationClient;

namespace Torrovio.UIAutomation.ControlWrappers.ComboBox
{
    using Common = Torrovio.UIAutomation; // inside the namespace, so that Common is not Torrovio.Common
    internal class UIAutomationComboBoxHandler
    {
        #region Nested Handler Classes

        // Interface for combobox handler
        internal interface IItemHandler
        {
            /// <summary>
            /// Called once per child in order; returning true moves on to the next sibling, false
            /// ends the walk at this item.
            /// </summary>
            bool HandleItem(UIA.IUIAutomationElement element, int index);
        }

        // COMBOBOX HANDLER METHODS
        internal class GetCountHandler : IItemHandler
        {
            public int Count { get; private set; }
            public bool HandleItem(UIA.IUIAutomationElement element, int index)
            {
                Count++;
                return true;
            }
        }
        internal class GetItemsHandler : IItemHandler
        {
            public List<string> Items { get; private set; } = new List<string>();
            public bool HandleItem(UIA.IUIAutomationElement element, int index)
            {
                Items.Add(element.CurrentName);
                return true;
            }
        }
        internal class GetSelectedIndexHandler : IItemHandler
        {
            public int SelectedIndex { get; private set; } = -1;
            public bool HandleItem(UIA.IUIAutomationElement element, int index)
            {
                bool keepProcessing = true;
                UIA.IUIAutomationSelectionItemPattern selectitemPattern = element.GetCurrentPattern(UIA.UIA_PatternIds.UIA_SelectionItemPatternId) as UIA.IUIAutomationSelectionItemPattern;
                // CurrentIsSelected is an integer flag, so any non-zero value counts as selected;
                // the walk stops at the first such item, and SelectedIndex stays -1 if none is
                // selected.
                if (selectitemPattern != null && (selectitemPattern.CurrentIsSelected > 0))
                {
                    keepProcessing = false;
                    SelectedIndex = index;
                }
                return keepProcessing;
            }
        }
        internal class SetSelectedIndexHandler : IItemHandler
        {
            public int SelectIndex { get; private set; }
            public bool IndexSelected { get; private set; }

            public SetSelectedIndexHandler(int selectIndex)
            {
                SelectIndex = selectIndex;
            }

            public bool HandleItem(UIA.IUIAutomationElement element, int index)
            {
                bool keepProcessing = true;
                if (index == SelectIndex)
                {
                    keepProcessing = false;
                    UIA.IUIAutomationSelectionItemPattern selectitemPattern = element.GetCurrentPattern(UIA.UIA_PatternIds.UIA_SelectionItemPatternId) as UIA.IUIAutomationSelectionItemPattern;
                    // The item is clicked only when it is not already selected, so IndexSelected
                    // stays false when the requested item was selected beforehand or exposes no
                    // selection-item pattern.
                    if (selectitemPattern != null && (selectitemPattern.CurrentIsSelected == 0))
                    {
                        IndexSelected = true;
                        UIAutomationControlWrapper.ClickControl(element);
                    }
                }
                return keepProcessing;
            }
        }
        #endregion

        /// <summary>
        /// The returned index is where the walk ended, not always the list size: with three
        /// children and a handler that never stops it is 2, while a handler that stops at the
        /// second child yields 1.
        /// </summary>
        public static int HandleListItems(UIA.IUIAutomationElement element, IItemHandler handler)
        {
            UIA.IUIAutomationTreeWalker treeWalker = Common.UIAutomationUtilities.UIAutomation.ControlViewWalker;
            UIA.IUIAutomationElement childElement = element;
            int itemIndex = -1;
            if (childElement != null)
            {
                UIA.IUIAutomationElement itemElement = Common.UIAutomationUtilities.UIAutomation.ControlViewWalker.GetFirstChildElement(childElement);
                while (itemElement != null)
                {
                    itemIndex++;
                    if (!handler.HandleItem(itemElement, itemIndex))
                        break;
                    itemElement = treeWalker.GetNextSiblingElement(itemElement);
                }
            }
            return itemIndex;
        }
    }
}
