using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using RaltaRix.OCR;
using Torrovio.Interop;
using Color = System.Drawing.Color;
using Point = System.Drawing.Point;
using UIAutomationClient;
using Rectangle = System.Drawing.Rectangle;

namespace RaltaRix.Adapters
{
    public static class COMUIAutomationHelper
    {
        private static readonly string ClassName = "COMUIAutomationHelper";
        private static readonly object sLock = new object();

        private enum ClickByProperty
        {
            Text = 0,
            Name = 1,
        }

        public enum SelectionStrategy
        {
            CtrlA = 0,
            CtrlABackspace,
            HomeShiftEnd,
            HomeShiftEndBackspace,
            Home,
            End,
            DoubleClick,
            None
        }

        #region External

        [DllImport("user32.dll", EntryPoint = "mouse_event")]
        private static extern void mouse_event(int dwFlags, int dx, int dy,
                        int dwData, int dwExtraInfo);

        private const int MOUSEEVENTF_MOVE = 0x0001;
        private const int MOUSEEVENTF_LEFTDOWN = 0x0002;
        private const int MOUSEEVENTF_LEFTUP = 0x0004;
        private const int MOUSEEVENTF_RIGHTDOWN = 0x0008;
        private const int MOUSEEVENTF_RIGHTUP = 0x00010;
        private const int MOUSEEVENTF_ABSOLUTE = 0x8000;
        private const int MOUSEEVENTF_VIRTUALDESK = 0x4000;

        //Based off the virtual keyCode from the keys string
        [DllImport("user32", EntryPoint = "VkKeyScanW")]
        public static extern short VkKeyScanW([MarshalAs(UnmanagedType.U2)] short cChar);

        private const string POP_UP_CLASS = "Popup";
        private const string CONTEXT_MENU_CLASS = "ContextMenu";
        
        public const int HIGHLIGHT_BORDER_SIZE = 3;

        #endregion // External

        #region Fields

        private static IUIAutomation sUIAutomation;

        #endregion // Fields

        #region Public

        public static IUIAutomation UIAutomation
        {
            get
            {
                lock (sLock)
                {
                    if (sUIAutomation == null)
                    {
                        sUIAutomation = new CUIAutomationClass();
                    }

                    return sUIAutomation;
                }
            }
        }

        #region Win32 API Calls

        public static bool ClickWindowChildByName(IUIAutomationElement automationElementChild, IntPtr handle, IControlTarget  target)
        {
            if (automationElementChild == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".ClickWindowChildByName: Unable to find Automation Element with the specified name. Be sure your capitalization is correct");
                return false;
            }
            
            IControlTarget controlTarget;
            var clickablePoint = PrepareForClick(target, automationElementChild, handle, out controlTarget);
            controlTarget.PerformClick(clickablePoint.X, clickablePoint.Y);
           
            return true;
        }

        public static bool DoubleClickWindowChildByName(IUIAutomationElement automationElementChild,
            IntPtr handle, IControlTarget target)
        {
            if (automationElementChild == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".DoubleClickWindowChildByName: Unable to find Automation Element with the specified name. Be sure your capitalization is correct");
                return false;
            }

            IControlTarget controlTarget;
            var clickablePoint = PrepareForClick(target, automationElementChild, handle, out controlTarget);
            controlTarget.PerformDoubleClick(clickablePoint.X, clickablePoint.Y);
            
            return true;
        }

        public static bool ClickWindowChildByText(IUIAutomationElement automationElementChild, IntPtr handle, IControlTarget target)
        {
            if (automationElementChild == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".ClickWindowChildByText: Unable to find Automation Element with the specified text. Be sure your capitalization is correct");
                return false;
            }
            
            IControlTarget controlTarget;
            var clickablePoint = PrepareForClick(target, automationElementChild, handle, out controlTarget);
            controlTarget.PerformClick(clickablePoint.X, clickablePoint.Y);

            return true;
        }

        public static bool DoubleClickWindowChildByText(IUIAutomationElement automationElementChild,
            IntPtr handle, IControlTarget target)
        {
            if (automationElementChild == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".DoubleClickWindowChildByText: Unable to find Automation Element with the specified text. Be sure your capitalization is correct");
                return false;
            }

            IControlTarget controlTarget;
            var clickablePoint = PrepareForClick(target, automationElementChild, handle, out controlTarget);
            controlTarget.PerformDoubleClick(clickablePoint.X, clickablePoint.Y);

            return true;
        }

        public static bool DoubleClickWindowChildByText(IControlTarget childTarget,IntPtr handle,
            IControlTarget target)
        {
            if (childTarget == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".DoubleClickWindowChildByText: Unable to find IControlTarget with the specified text. Be sure your capitalization is correct");
                return false;
            }

            var rect = childTarget.ScreenRectangle;
            var tagPoint = new tagPOINT
                               {
                                   x = rect.Left + rect.Width/2,
                                   y = rect.Top + rect.Height/2
                               };

            IControlTarget controlTarget;
            var clickablePoint = PrepareForClick(target, ScreenToLocalPoint(tagPoint, handle), out controlTarget);
            controlTarget.PerformDoubleClick(clickablePoint.X, clickablePoint.Y);

            return true;
        }

        public static bool ClickWindowChildByPoint(Point point, IntPtr handle, IControlTarget target)
        {
            IControlTarget innerTarget = null;

            GetInnerTargetFromPoint((ITargetProvider)target, point, ref innerTarget);
            if (innerTarget == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".ClickWindowChildByPoint: Unable to find innermost Target, clicking by screen");
                return ClickScreenPositionByPoint(point);
            }

            var tagPoint = new tagPOINT { x = point.X, y = point.Y };
            IControlTarget controlTarget;

            var clickablePoint = PrepareForClick(target, ScreenToLocalPoint(tagPoint, handle), out controlTarget);
            try
            {
                controlTarget.PerformClick(clickablePoint.X, clickablePoint.Y);
            }
            catch (Exception e) when (e.InnerException != null && (e.InnerException is NotImplementedException || e.InnerException.ToString().ToLower().Contains("not implemented")))
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, ClassName + ".ClickWindowChildByPoint: PerformClick XY is not supported for this target, attempting basic Perform Click.");
	            controlTarget.PerformClick();
            }
            
            return true;
        }

        public static bool DoubleClickWindowChildByPoint(Point point, IntPtr handle, IControlTarget target)
        {
            IControlTarget innerTarget = null;

            GetInnerTargetFromPoint((ITargetProvider)target, point, ref innerTarget);
            if (innerTarget == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".DoubleClickWindowChildByPoint: Unable to find innermost Target, double clicking by screen");
                return ClickScreenPositionByPoint(point);
            }

            var innerTargetRect = innerTarget.ScreenRectangle;
            var tagPoint = new tagPOINT
                               {
                                   x = innerTargetRect.Left + innerTargetRect.Width / 2,
                                   y = innerTargetRect.Top + innerTargetRect.Height / 2
                               };

            IControlTarget ct;
            var clickablePoint = PrepareForClick(target, ScreenToLocalPoint(tagPoint, handle), out ct);
            ct.PerformDoubleClick(clickablePoint.X, clickablePoint.Y);

            return true;
        }

        public static bool ClickScreenPositionByPoint(Point point)
        {

            Diagnostic.TraceVerbose($"{ClassName}.{nameof(ClickScreenPositionByPoint)}: Clicking screen position ({point.X},{point.Y})");
            //Convert screen to coords, 
            var bounds = SystemInformation.VirtualScreen;
            var newX = (point.X - bounds.Left) * 65535 / bounds.Width;
            var newY = (point.Y - bounds.Top) * 65535 / bounds.Height;

            //send inputs
            mouse_event(MOUSEEVENTF_ABSOLUTE | MOUSEEVENTF_VIRTUALDESK | MOUSEEVENTF_MOVE, newX, newY, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
            return true;
        }

        public static bool DoubleClickScreenPositionByPoint(Point point)
        {
            Diagnostic.TraceVerbose($"{ClassName}.{nameof(DoubleClickScreenPositionByPoint)}: Double clicking screen position ({point.X},{point.Y})");

            //convert screen to coords
            var bounds = SystemInformation.VirtualScreen;
            var newX = (point.X - bounds.Left) * 65535 / bounds.Width;
            var newY = (point.Y - bounds.Top) * 65535 / bounds.Height;

            mouse_event(MOUSEEVENTF_ABSOLUTE | MOUSEEVENTF_VIRTUALDESK | MOUSEEVENTF_MOVE, newX, newY, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTDOWN, 0, 0, 0, 0);
            mouse_event(MOUSEEVENTF_LEFTUP, 0, 0, 0, 0);

            return true;
        }

        public static bool SetWindowChildText(IUIAutomationElement automationElementChild, IntPtr handle, IControlTarget target, string text)
        {
            if (automationElementChild == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".SetWindowChildText: Unable to find Automation Element with the specified text. Be sure your capitalization is correct");
                return false;
            }
            var localPoint = GetClickablePoint(automationElementChild, handle);
            var absolutePoint = new Point(localPoint.X + target.ScreenRectangle.Left, localPoint.Y + target.ScreenRectangle.Top);
            IControlTarget innerTarget = null;

            GetInnerTargetFromPoint((ITargetProvider)target, absolutePoint, ref innerTarget);

            if (innerTarget != null)
            {
                innerTarget.Text = text;
            }
            
            return true;
        }

        public static bool SendKeysToWindow(Point clickPosition, IntPtr handle, IControlTarget target, string keys, SelectionStrategy selectionStrategy,
            bool screenClick)
        {
            var tagPoint = new tagPOINT { x = clickPosition.X, y = clickPosition.Y };
            IControlTarget controlTarget;

            var clickablePoint = PrepareForClick(target, ScreenToLocalPoint(tagPoint, handle), out controlTarget);
            IntPtr handleToSendKeys = controlTarget.GetHandle();
            if (handleToSendKeys == IntPtr.Zero)
            {
                handleToSendKeys = handle;
            }
            if (screenClick)
            {
                ClickScreenPositionByPoint(clickPosition);
                Thread.Sleep(50);
                
            }
            else
            {
                controlTarget.PerformClick(clickablePoint.X, clickablePoint.Y);
            }
            
            var foundChar = false;
            foreach (var ch in keys)
            {
                //some characters can't be mapped with the keyboard, so we need to use
                //sendkeys method
                var key = VkKeyScanW((short)ch);
                if (key == -1)
                {
                    foundChar = true;
                    Diagnostic.TraceWarning(TraceCategory.ADAPTERS,ClassName + ".SendKeysToWindow: Characters cannot be mapped to keyboard, using SendKeys method.");
                    break;
                }
            }

            switch (selectionStrategy)
            {
                case SelectionStrategy.DoubleClick:
                    //do double click to highlight text
                    if (screenClick)
                    {
                        DoubleClickScreenPositionByPoint(clickPosition);
                        Thread.Sleep(50);

                    }
                    else
                    {
                        controlTarget.PerformDoubleClick(clickablePoint.X, clickablePoint.Y);
                    }
                    break;
                case SelectionStrategy.CtrlA:
                    if (foundChar)
                    {
                        controlTarget.SendKeys("^a", true);
                    }
                    else
                    {
                        BrokersInterop.SimulateKeyboardInput(handleToSendKeys, "^a");
                    }
                    break;
                case SelectionStrategy.CtrlABackspace:
                    if (foundChar)
                    {
                        controlTarget.SendKeys("^a{BS}", true);
                    }
                    else
                    {
                        BrokersInterop.SimulateKeyboardInput(handleToSendKeys, "^a{BS}");
                    }
                    break;
                case SelectionStrategy.HomeShiftEnd:
                    if (foundChar)
                    {
                        controlTarget.SendKeys("{HOME}+{END}", true);
                    }
                    else
                    {
                        BrokersInterop.SimulateKeyboardInput(handleToSendKeys, "{HOME}+{END}");
                    }
                    break;
                case SelectionStrategy.HomeShiftEndBackspace:
                    if (foundChar)
                    {
                        controlTarget.SendKeys("{HOME}+{END}{BS}", true);
                    }
                    else
                    {
                        BrokersInterop.SimulateKeyboardInput(handleToSendKeys, "{HOME}+{END}{BS}");
                    }
                    break;
                case SelectionStrategy.Home:
                    if (foundChar)
                    {
                        controlTarget.SendKeys("{HOME}", true);
                    }
                    else
                    {
                        BrokersInterop.SimulateKeyboardInput(handleToSendKeys, "{HOME}");
                    }
                    break;
                case SelectionStrategy.End:
                    if (foundChar)
                    {
                        controlTarget.SendKeys("{END}", true);
                    }
                    else
                    {
                        BrokersInterop.SimulateKeyboardInput(handleToSendKeys, "{END}");
                    }
                    break;
            }

            if (foundChar)
            {
                controlTarget.SendKeys(keys, true);
            }
            else
            {
                BrokersInterop.SimulateKeyboardInput(handleToSendKeys, keys);
            }
            Thread.Sleep(50);

            return true;
        }

        #endregion // Win32 API Calls

        #region Element Behavoirs

        public static bool InvokeAutomationElement(IUIAutomationElement element, string methodName)
        {
            var returnVal = false;
            var pattern = element.GetCurrentPattern(UIA_PatternIds.UIA_InvokePatternId);
            var invokePattern = pattern as IUIAutomationInvokePattern;

            if (invokePattern != null)
            {
                returnVal = true;
                invokePattern.Invoke();
            }
            else
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, methodName + " : This Automation Element does not support the InvokePattern, trying Select.");
            }

            if (!returnVal)
            {
                pattern = element.GetCurrentPattern(UIA_PatternIds.UIA_SelectionItemPatternId);
                var itemPattern = pattern as IUIAutomationSelectionItemPattern;
                if (itemPattern != null)
                {
                    returnVal = true;
                    itemPattern.Select();
                }
                else
                {
                    Diagnostic.TraceWarning(TraceCategory.ADAPTERS, methodName + " : This Automation Element does not support the SelectionItemPattern, trying Toggle.");
                }
            }

            if (!returnVal)
            {
                pattern = element.GetCurrentPattern(UIA_PatternIds.UIA_TogglePatternId);
                var togglePattern = pattern as IUIAutomationTogglePattern;
                if (togglePattern != null)
                {
                    returnVal = true;
                    togglePattern.Toggle();
                }
                else
                {
                    Diagnostic.TraceWarning(TraceCategory.ADAPTERS, methodName + " : This Automation Element does not support the TogglePattern.");
                }
            }

            return returnVal;
        }

        public static IUIAutomationElement GetAutomationElementChildByName(IntPtr handle, IControlTarget target,string name, bool checkRectangle, Rectangle originalRectangle, bool useRegex)
        {
            return GetAutomationElementByPattern(handle, target, name, checkRectangle, originalRectangle, ClickByProperty.Name, useRegex);
        }
        
        public static IUIAutomationElement GetAutomationElementChildByText(IntPtr handle, IControlTarget target, string text, bool checkRectangle, Rectangle originalRectangle, bool useRegex)
        {
            return GetAutomationElementByPattern(handle, target,text, checkRectangle, originalRectangle, ClickByProperty.Text, useRegex);
        }

        public static string GetAutomationElementValue(IUIAutomationElement element)
        {
            string methodName = ClassName + ".GetAutomationElementValue";
            var type = element.CurrentControlType;
            try
            {
                object pattern;
                if (type == UIA_ControlTypeIds.UIA_EditControlTypeId ||
                    type == UIA_ControlTypeIds.UIA_DocumentControlTypeId)
                {
                    pattern = element.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId);
                    var textPattern = pattern as IUIAutomationTextPattern;
                    if (textPattern != null)
                    {
                        return textPattern.DocumentRange.GetText(-1);
                    }

                    pattern = element.GetCurrentPattern(UIA_PatternIds.UIA_ValuePatternId);
                    var valuePattern = pattern as IUIAutomationValuePattern;
                    if (valuePattern != null)
                        return valuePattern.CurrentValue;
                }
                else if (type == UIA_ControlTypeIds.UIA_ComboBoxControlTypeId)
                {
                    pattern = element.GetCurrentPattern(UIA_PatternIds.UIA_ValuePatternId);
                    var valuePattern = pattern as IUIAutomationValuePattern;
                    if (valuePattern != null)
                        return valuePattern.CurrentValue;

                    pattern = element.GetCurrentPattern(UIA_PatternIds.UIA_SelectionPatternId);
                    var selectionPattern = pattern as IUIAutomationSelectionPattern;
                    if (selectionPattern != null)
                        return selectionPattern.GetCurrentSelection().GetElement(0).CurrentName;
                }
                else if (type == UIA_ControlTypeIds.UIA_PaneControlTypeId)
                {
                    pattern = element.GetCurrentPattern(UIA_PatternIds.UIA_ValuePatternId);
                    var valuePattern = pattern as IUIAutomationValuePattern;
                    if (valuePattern != null)
                        return valuePattern.CurrentValue;
                }
                else if (type == UIA_ControlTypeIds.UIA_TabControlTypeId)
                {
                    pattern = element.GetCurrentPattern(UIA_PatternIds.UIA_SelectionPatternId);
                    var selectionPattern = pattern as IUIAutomationSelectionPattern;
                    if (selectionPattern != null)
                        return selectionPattern.GetCurrentSelection().GetElement(0).CurrentName;
                }
            }
            catch
            {
               Diagnostic.TraceError(TraceCategory.ADAPTERS,methodName + " : Error getting value for automation element, because the object was in a bad state.");
            }
            return element.CurrentName;
        }

        #endregion // Element Behaviors

        #region OCR

        public static IUIAutomationElement GetAdjacentAutomationText(IntPtr handle, IUIAutomationElement promptElement,
            AutomateChildParameters.SearchPosition position, AutomateChildParameters.DistanceFrom distanceFrom, int distanceLimit)
        {
            if (position == AutomateChildParameters.SearchPosition.FromPoint)
            {
                return promptElement;
            }

            var methodName = ClassName + ".GetAdjacentAutomationText";
            var element = UIAutomation.ElementFromHandle(handle);
            if (element == null)
            {
                throw new Exception("AutomationElement not found for provided handle.");
            }

            var elementChildren = element.FindAll(TreeScope.TreeScope_Descendants, UIAutomation.CreateTrueCondition());
            if(elementChildren == null)
            {
                throw new ArgumentException("AutomationElement descendants not found.");
            }
            Diagnostic.TraceVerbose($"{methodName} - Found {elementChildren.Length} element children to look for adjacent text");
            IUIAutomationElement bestAdjacentElement = null;

            for (var i = 0; i < elementChildren.Length; i++)
            {
                var current = elementChildren.GetElement(i);
                if (current == promptElement || IsContainerElement(current))
                {
                    continue;
                }

                if (!CheckPosition(promptElement, current, position, distanceFrom, distanceLimit))
                {
                    continue;
                }

                var adjacent = current;
                if (bestAdjacentElement == null)
                {
                    bestAdjacentElement = adjacent;
                }
                else if(CheckIsCloser(bestAdjacentElement, adjacent, position))
                {
                    bestAdjacentElement = adjacent;
                }
            }

            return bestAdjacentElement;
        }

        #endregion

        #region Testing

        public static void Highlight(IUIAutomationElement element, IControlTarget target)
        {
            var boundingRectValue = element.GetCurrentPropertyValueEx(UIA_PropertyIds.UIA_BoundingRectanglePropertyId, 1);
            if (boundingRectValue == null)
            {
                return;
            }

            var boundingRect = BoundingRectangleToRect(boundingRectValue);
            
            Highlight(boundingRect, target);
        }

        public static void Highlight(Rect boundingRect, IControlTarget target)
        {
            while (target.ParentTarget is IControlTarget)
            {
                target = (IControlTarget)target.ParentTarget;
            }

            RECT rect = new RECT();
            var xOffset = target.ScreenRectangle.X;
            var yOffset = target.ScreenRectangle.Y;
            rect.Left = (int)boundingRect.Left - xOffset;
            rect.Top = (int)boundingRect.Top - yOffset;
            rect.Right = (int)boundingRect.Right - xOffset;
            rect.Bottom = (int)boundingRect.Bottom - yOffset;

            for (var i = 0; i < 6; i++)
            {
                Invert(target.GetHandle(), rect);
                Thread.Sleep(333);   // We want to hightlight a time unit.
            }
        }

        #endregion // Testing

        #region ContextMenu
        
        public static bool ClickContextMenuByPath(string path)
        {
            var popUpWindow = FindChildAutomationElementByClass(UIAutomation.GetRootElement(), POP_UP_CLASS);
            
            if (popUpWindow == null)
            {
                var childElements = UIAutomation.ControlViewWalker.GetFirstChildElement(UIAutomation.GetRootElement());
                while(childElements != null)
                {
                    popUpWindow = FindChildAutomationElementByClass(childElements, POP_UP_CLASS);
                    if(popUpWindow != null)
                    {
                        break;
                    }
                    childElements = UIAutomation.ControlViewWalker.GetNextSiblingElement(childElements);
                }

                if (popUpWindow == null)
                {
                    Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".ClickContextMenuByPath:Context menu pop up window could not be found.");
                    return false;
                }
            }
            
            var contextMenu = FindChildAutomationElementByClass(popUpWindow, CONTEXT_MENU_CLASS);

            if (contextMenu == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".ClickContextMenuByPath:Context menu could not be found.");
                return false;
            }

            var options = Regex.Split(path, @"(?<!($|[^\\])(\\\\)*?\\)/");
            var current = contextMenu;
            for (var i = 0; i < options.Length; i++)
            {
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, "ClickContextMenuByPath : Pattern: " + options[i]);
                var item = current.FindFirst(TreeScope.TreeScope_Children,
                                                    UIAutomation.CreateAndCondition(
                                                        UIAutomation.CreatePropertyCondition(
                                                        UIA_PropertyIds.UIA_AutomationIdPropertyId,string.Empty),
                                                        UIAutomation.CreatePropertyCondition(
                                                            UIA_PropertyIds.UIA_NamePropertyId, options[i])));
                if (item == null)
                {
                    Diagnostic.TraceError(TraceCategory.ADAPTERS,ClassName + "." + nameof(ClickContextMenuByPath)+"Context menu item \"" + options[i] + "\" could not be found.");
                    return false;
                }
                if (i == options.Length - 1)
                {
                    var invokePattern = item.GetCurrentPattern(UIA_PatternIds.UIA_InvokePatternId) as IUIAutomationInvokePattern;
                    if (invokePattern != null)
                    {
                        invokePattern.Invoke();
                    }
                    else
                    {
                        Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".ClickContextMenuByPathUnable to invoke click on context menu item.");
                        return false;
                    }
                }
                else
                {
                    var expandCollapsePattern =
                        item.GetCurrentPattern(UIA_PatternIds.UIA_ExpandCollapsePatternId) as IUIAutomationExpandCollapsePattern;
                    if(expandCollapsePattern != null)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, "ClickContextMenuByPath : Expand Pattern: " + options[i]);
                        expandCollapsePattern.Expand();
                        current = item;
                    }
                    else
                    {
                        Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, "ClickContextMenuByPath : Try Invoke");
                        var invokePattern = item.GetCurrentPattern(UIA_PatternIds.UIA_InvokePatternId) as IUIAutomationInvokePattern;
                        if (invokePattern != null)
                        {
                            Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, "ClickContextMenuByPath : Invoke Pattern: " + options[i]);
                            invokePattern.Invoke();
                            current = item;
                        }
                        else
                        {
                            Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + "."+nameof(ClickContextMenuByPath)+ "Unable to expand or invoke click on context menu item\"" + options[i] + "\"");
                            return false;
                        }
                    }
                }
                
            }
            return true;
        }

        public static bool ClickContextMenuByIndex(int index)
        {
            var popUpWindow = FindChildAutomationElementByClass(UIAutomation.GetRootElement(), POP_UP_CLASS);

            if (popUpWindow == null)
            {
                var childElements = UIAutomation.ControlViewWalker.GetFirstChildElement(UIAutomation.GetRootElement());
                while (childElements != null)
                {
                    popUpWindow = FindChildAutomationElementByClass(childElements, POP_UP_CLASS);
                    if (popUpWindow != null)
                    {
                        break;
                    }
                    childElements = UIAutomation.ControlViewWalker.GetNextSiblingElement(childElements);
                }
            }

            if (popUpWindow == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName+".ClickContextMenuByIndex:Could not find Context Menu pop up window");
                return false;
            }
            var contextMenu = FindChildAutomationElementByClass(popUpWindow, CONTEXT_MENU_CLASS);
            if (contextMenu == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".ClickContextMenuByIndex:Could not find Context Menu");
                return false;
            }
            
            return ClickItem(contextMenu, index);
        }
        
        public static bool ClickContextMenuByText(string text)
        {
            var popUpWindow = FindChildAutomationElementByClass(UIAutomation.GetRootElement(), POP_UP_CLASS);
            if (popUpWindow == null)
            {
                var childElements = UIAutomation.ControlViewWalker.GetFirstChildElement(UIAutomation.GetRootElement());
                while (childElements != null)
                {
                    popUpWindow = FindChildAutomationElementByClass(childElements, POP_UP_CLASS);
                    if (popUpWindow != null)
                    {
                        break;
                    }
                    childElements = UIAutomation.ControlViewWalker.GetNextSiblingElement(childElements);
                }
            }
            if(popUpWindow == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".ClickContextMenuByText:Could not find Context Menu pop up window");
                return false;
            }
            var contextMenu = FindChildAutomationElementByClass(popUpWindow, CONTEXT_MENU_CLASS);
            if (contextMenu == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, ClassName + ".ClickContextMenuByText:Could not find context menu");
                return false;
            }
            return ClickItem(contextMenu, text);
        }

        public static IUIAutomationElement FindChildAutomationElementByClass(IUIAutomationElement parentElement, string className)
        {
            return parentElement.FindFirst(TreeScope.TreeScope_Children,
                                                    UIAutomation.CreateAndCondition(
                                                        UIAutomation.CreatePropertyCondition(
                                                        UIA_PropertyIds.UIA_IsEnabledPropertyId,true),
                                                        UIAutomation.CreatePropertyCondition(
                                                        UIA_PropertyIds.UIA_ClassNamePropertyId,className)));
        }

        public static IUIAutomationElement FindChildAutomationElementByControlType(IUIAutomationElement parentElement, string controlType)
        {
            return parentElement.FindFirst(TreeScope.TreeScope_Descendants,
                                            UIAutomation.CreateAndCondition(
                                                UIAutomation.CreatePropertyCondition(
                                                UIA_PropertyIds.UIA_IsEnabledPropertyId,true),
                                                UIAutomation.CreatePropertyCondition(
                                                UIA_PropertyIds.UIA_LocalizedControlTypePropertyId,controlType)));
        }

        #endregion
        #endregion
        #region private

        private static bool CheckPosition(IUIAutomationElement promptElement, IUIAutomationElement adjacentElement,AutomateChildParameters
            .SearchPosition position, AutomateChildParameters.DistanceFrom distanceFrom, int distanceLimit)
        {
            var promptRect = promptElement.CurrentBoundingRectangle;
            var adjacentRect = adjacentElement.CurrentBoundingRectangle;
            switch (position)
            {
                case AutomateChildParameters.SearchPosition.Left:
                    // Check if we found element right of the prompt
                    if (adjacentRect.left <= promptRect.left)
                        return false;

                    // Check if we found element above bounding rectangle
                    if (adjacentRect.bottom <= promptRect.top)
                        return false;

                    // Check if we found element below bounding rectangle
                    if (adjacentRect.top >= promptRect.bottom)
                        return false;

                    switch (distanceFrom)
                    {
                        case AutomateChildParameters.DistanceFrom.Left:
                            if ((promptRect.left + distanceLimit) < adjacentRect.left)
                            {
                                return false;
                            }
                            break;
                        case AutomateChildParameters.DistanceFrom.Right:
                            if ((promptRect.right + distanceLimit) < adjacentRect.left)
                            {
                                return false;
                            }
                            break;
                        case AutomateChildParameters.DistanceFrom.Center:
                            var centerX = (promptRect.right - promptRect.left) / 2;
                            if ((promptRect.left + centerX + distanceLimit) < adjacentRect.left)
                            {
                                return false;
                            }
                            break;
                    }
                    return true;
                case AutomateChildParameters.SearchPosition.Right:
                    // Check if we found element left of the prompt
                    if (adjacentRect.right >= promptRect.right)
                        return false;

                    // Check if we found element above bounding rectangle
                    if (adjacentRect.bottom <= promptRect.top)
                        return false;

                    // Check if we found element below bounding rectangle
                    if (adjacentRect.top >= promptRect.bottom)
                        return false;

                    switch (distanceFrom)
                    {
                        case AutomateChildParameters.DistanceFrom.Left:
                            if ((promptRect.left - distanceLimit) > adjacentRect.right)
                            {
                                return false;
                            }
                            break;
                        case AutomateChildParameters.DistanceFrom.Right:
                            if ((promptRect.right - distanceLimit) > adjacentRect.right)
                            {
                                return false;
                            }
                            break;
                        case AutomateChildParameters.DistanceFrom.Center:
                            var centerX = (promptRect.right - promptRect.left) / 2;
                            if ((promptRect.left + centerX - distanceLimit) > adjacentRect.right)
                            {
                                return false;
                            }
                            break;
                    }
                    return true;
                case AutomateChildParameters.SearchPosition.Above:
                    if (adjacentRect.top <= promptRect.top)
                        return false;

                    // Check if we found element left of bounding rectangle
                    if (adjacentRect.right <= promptRect.left)
                        return false;

                    // Check if we found element right of bounding rectangle
                    if (adjacentRect.left >= promptRect.right)
                        return false;

                    switch (distanceFrom)
                    {
                        case AutomateChildParameters.DistanceFrom.Left:
                            if ((promptRect.top + distanceLimit) < adjacentRect.top)
                            {
                                return false;
                            }
                            break;
                        case AutomateChildParameters.DistanceFrom.Right:
                            if ((promptRect.bottom + distanceLimit) < adjacentRect.top)
                            {
                                return false;
                            }
                            break;
                        case AutomateChildParameters.DistanceFrom.Center:
                            var centerY = (promptRect.bottom - promptRect.top) / 2;
                            if ((promptRect.top + centerY + distanceLimit) < adjacentRect.top)
                            {
                                return false;
                            }
                            break;
                    }
                    return true;
                case AutomateChildParameters.SearchPosition.Below:
                    if (adjacentRect.bottom >= promptRect.bottom)
                        return false;

                    // Check if we found element left of bounding rectangle
                    if (adjacentRect.right <= promptRect.left)
                        return false;

                    // Check if we found element right of bounding rectangle
                    if (adjacentRect.left >= promptRect.right)
                        return false;

                    switch (distanceFrom)
                    {
                        case AutomateChildParameters.DistanceFrom.Left:
                            if ((promptRect.top - distanceLimit) > adjacentRect.bottom)
                            {
                                return false;
                            }
                            break;
                        case AutomateChildParameters.DistanceFrom.Right:
                            if ((promptRect.bottom - distanceLimit) > adjacentRect.bottom)
                            {
                                return false;
                            }
                            break;
                        case AutomateChildParameters.DistanceFrom.Center:
                            var centerY = (promptRect.bottom - promptRect.top) / 2;
                            if ((promptRect.top + centerY - distanceLimit) > adjacentRect.bottom)
                            {
                                return false;
                            }
                            break;
                    }
                    return true;
                default :
                    return false;
            }
        }

        private static bool CheckIsCloser(IUIAutomationElement candidateElement, IUIAutomationElement checkElement,
            AutomateChildParameters.SearchPosition position)
        {
            var candidateRect = candidateElement.CurrentBoundingRectangle;
            var checkRect = checkElement.CurrentBoundingRectangle;
            switch (position)
            {
                case AutomateChildParameters.SearchPosition.Left:
                    if (checkRect.left < candidateRect.left)
                    {
                        return true;
                    }
                    return false;

                case AutomateChildParameters.SearchPosition.Right:
                    if(checkRect.right > candidateRect.right)
                    {
                        return true;
                    }
                    return false;

                case AutomateChildParameters.SearchPosition.Above:
                    if (checkRect.top < candidateRect.top)
                    {
                        return true;
                    }
                    return false;

                case AutomateChildParameters.SearchPosition.Below:
                    if (checkRect.bottom > candidateRect.bottom)
                    {
                        return true;
                    }
                    return false;

                default:
                    return false;
                    
            }
        }
        
        private static void GetInnerTargetFromPoint(ITargetProvider nodeTarget, Point absolutePositionClickPoint, ref IControlTarget currentBestTarget)
        {
            var methodName = ClassName + ".GetInnerTargetFromPoint";

            if (currentBestTarget == null)
            {
                currentBestTarget = (IControlTarget)  nodeTarget;
            }

            List<Target> children;
            if (nodeTarget is IVirtualTargetProvider)
            {
                var provider = (IVirtualTargetProvider)nodeTarget;
                children = provider.GetVirtualTargets().OfType<Target>().ToList();
            }
            else
            {
                children = nodeTarget.GetTargets(null).OfType<Target>().ToList();
            }

            if (children.Count == 0)
            {
                currentBestTarget = CompareTargets(nodeTarget, currentBestTarget, absolutePositionClickPoint);
                return;
            }

            var recursed = false;
            foreach (var child in children)
            {
                var childTarget = (IControlTarget) child;
                if (childTarget.ScreenRectangle.Contains(absolutePositionClickPoint))
                {
                    if (childTarget.GetHandle() == IntPtr.Zero ||
                        childTarget.GetHandle() != childTarget.ParentTarget.GetHandle())
                    {
                        recursed = true;
                        Diagnostic.TraceInfo(TraceCategory.ADAPTERS, methodName + " : Child target with name: " + childTarget.Name +
                                    " is a potential candidate for innermost target, recurse on it");
                        GetInnerTargetFromPoint((ITargetProvider)child, absolutePositionClickPoint, ref currentBestTarget);
                    }
                }
            }

            if (!recursed)
            {
                currentBestTarget = CompareTargets(nodeTarget, currentBestTarget, absolutePositionClickPoint);
            }
        }

        //This method will also set the output final Target which is the innermost target containing the desired automation element
        private static Point PrepareForClick(IControlTarget target, IUIAutomationElement automationElement, IntPtr handle, out IControlTarget finalTarget)
        {
            return PrepareForClick(target,GetClickablePoint(automationElement, handle), out finalTarget);
        }

        private static Point PrepareForClick(IControlTarget target, Point clickPoint, out IControlTarget finalTarget)
        {
            var methodName = ClassName + ".PrepareForClick";
            var absoluteClickablePointOfElement = new Point(clickPoint.X + target.ScreenRectangle.Left,
                                                        clickPoint.Y + target.ScreenRectangle.Top);
            Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, $"{methodName} : Absolute coordinates of Clickable point are: ({absoluteClickablePointOfElement.X}, {absoluteClickablePointOfElement.Y})");

            finalTarget = null;
            GetInnerTargetFromPoint((ITargetProvider)target, absoluteClickablePointOfElement, ref finalTarget);

            var coordinateOffset = new Point(0, 0);

            if (target.Control.GetType() == typeof(Adapters.Controls.Form))
            {
                //Java Forms
                if(target.GetType().FullName.Contains("JavaForm"))
                {
                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS,methodName + " : Original target was a Java Form, so the form border was ignored.");
                }
                else //Windows Forms
                {
                    //In the case where the initial target is a form, we have to account for the border thickness, since the rectangle our NG points us
                    //to is that of the total form, including borders, while all other children rectangles are calculated as relative positions from that initial rectangle
                    //which does account for the borders. This then becomes the initial value of the coordinate offset.
                    coordinateOffset = GetBorderThickness(target);
                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{methodName} : Original target was a Windows Form, adding the windows form border as the initial offset value of: {coordinateOffset.X}, {coordinateOffset.Y}");
                }
            }

            if (finalTarget != target)
            {
                Diagnostic.TraceInfo(TraceCategory.ADAPTERS,
                methodName + " : Walking up the target hierarchy to iteratively create the offset from the innermost target to" +
                "the original target so that we PerformClick on the right location.");

                var current = finalTarget;
                do
                {
                    coordinateOffset.X += current.Left;
                    coordinateOffset.Y += current.Top;
                    Diagnostic.TraceVerbose(TraceCategory.ADAPTERS,methodName + " : Current target name is : " + current.Name + ". " +
                                "Cumulative offset is : (" + coordinateOffset.X + ", " + coordinateOffset.Y + ")");
                    Diagnostic.TraceVerbose(TraceCategory.ADAPTERS,methodName + $" : Iteration Target values: Left: {current.Left}, Top: {current.Top}");
                    current = (IControlTarget)current.ParentTarget;
                } while (current != target);
            }

            var finalPoint = new Point
                                 {
                                     X = clickPoint.X - coordinateOffset.X,
                                     Y = clickPoint.Y - coordinateOffset.Y
                                 };
            Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, $"{methodName} : Final point to be clicked (relative to the innermost target) is : ({finalPoint.X}, {finalPoint.Y})");

            Diagnostic.TraceVerbose(TraceCategory.ADAPTERS,methodName + " : Attempting to Perform Click");
            return finalPoint;
        }

        private static Point GetBorderThickness(IControlTarget target)
        {
            int leftright = (target.Width - target.ClientRectangle.Width) / 2;
            int bottom = target.Height - target.ClientRectangle.Height - leftright;
            return new Point(leftright, bottom);
        }

        private static IControlTarget CompareTargets(ITargetProvider nodeTarget,
            IControlTarget currentBestTarget, Point absolutePositionClickPoint)
        {
            var methodName = ClassName + ".CompareTargets";
            var candidateTarget = (IControlTarget)nodeTarget;
            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, methodName + " : Target with name " + candidateTarget.Name +" is a candidate target, checking it against currentBestTarget");
            if (candidateTarget.ScreenRectangle.Contains(absolutePositionClickPoint))
            {
                Diagnostic.TraceInfo(TraceCategory.ADAPTERS, methodName + " : Current target contains the desired point, checking it's size.");
                if ((candidateTarget.Height*candidateTarget.Width) <=
                    (currentBestTarget.Height*currentBestTarget.Width))
                {
                    if (candidateTarget.Visible)
                    {
                        var bounds = candidateTarget.ScreenRectangle;
                        Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, $"{methodName} : Current target is the new best target with bounds:" +
                                    "X: " + bounds.X + ", Y: " + bounds.Y + ", Width: " + bounds.Width +
                                    ", Height: " + bounds.Height);
                        currentBestTarget = candidateTarget;
                    }
                }
            }
            return currentBestTarget;
        }

        private static Point GetClickablePoint(IUIAutomationElement element, IntPtr handle)
        {
            var point = new tagPOINT();
            var boundingRectValue = element.GetCurrentPropertyValueEx(UIA_PropertyIds.UIA_BoundingRectanglePropertyId, 1);
            //We can't get the element's bounding rectangle through the method that worked with Win 32 calls
            if (boundingRectValue == UIAutomation.ReservedNotSupportedValue)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS,ClassName + ".GetClickablePoint: Bounding Rectangle property not supported for this Automation element," +
                            "attempting to use GetClickablePoint. This will fail if the desired window is not in focus.");
                try
                {
                    element.GetClickablePoint(out point);
                }
                catch
                {
                    Diagnostic.TraceError(TraceCategory.ADAPTERS,ClassName + "." + nameof(GetClickablePoint) + ": Cannot find a Clickable point for the given Automation Element." +
                                 "This means that both the primary method of retrieving the element's location and element.GetClickablePoint() both failed.");
                    throw;
                }
            }
            else   
            {
                //convert location provided in GetCurrentPropertyValueEx to tagPOINT
                var rect = BoundingRectangleToRect(boundingRectValue);
                point.x = (int)(rect.Left + (rect.Width / 2.0));
                point.y = (int)(rect.Top + (rect.Height / 2.0));
            }
            return ScreenToLocalPoint(point, handle);
        }

        private static Point ScreenToLocalPoint(tagPOINT point, IntPtr handle)
        {
            var rect = new RECT();
            User.GetWindowRect(handle, ref rect);
            point.x -= rect.Left;
            point.y -= rect.Top;
            
            var returnPoint = new Point(point.x, point.y);

            Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, $"{ClassName}.{nameof(GetClickablePoint)} : Found Clickable Point at ({returnPoint.X}, {returnPoint.Y})");

            return returnPoint;
        }

        private static IUIAutomationElement GetAutomationElementByPattern(IntPtr handle, IControlTarget target, string pattern, bool checkRectangle, Rectangle originalRectangle, ClickByProperty clickType, bool useRegex)
        {
            var methodName = ClassName + ".GetAutomationElementByPattern";
            var element = UIAutomation.ElementFromHandle(handle);
            if (element == null)
            {
                throw new Exception("AutomationElement not found for provided handle.");
            }

            var elementChildren = element.FindAll(TreeScope.TreeScope_Descendants, UIAutomation.CreateTrueCondition());
            if (elementChildren == null)
            {
                throw new ArgumentException("AutomationElement descendants not found.");
            }
            Diagnostic.TraceVerbose($"{methodName} - Found {elementChildren.Length} element children that match the given pattern for the {clickType} property");

            for (var i = 0; i < elementChildren.Length; i++)
            {
                var current = elementChildren.GetElement(i);
                var propertyValues = new List<string>();
                if (clickType == ClickByProperty.Text)
                {
                    //Ignore ContainerType elements when looking for text
                    if (IsContainerElement(current))
                    {
                        continue;
                    }

                    // May end up duplicating each value, but not going to worry about that right now since it doesn't break any functionality and elements don't usually have all values
                    if (current.CurrentLabeledBy == null || !IsLabeledByType(current.CurrentControlType))
                    {
                        propertyValues.Add(current.CurrentName);
                    }
                    try
                    {
                        var pattObject = current.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId);
                        if (pattObject != null)
                        {
                            var textPattern = (IUIAutomationTextPattern)pattObject;
                            propertyValues.Add(textPattern.DocumentRange.GetText(-1));
                        }
                        pattObject = current.GetCurrentPattern(UIA_PatternIds.UIA_ValuePatternId);
                        if (pattObject != null)
                        {
                            var valuePattern = (IUIAutomationValuePattern)pattObject;
                            propertyValues.Add(valuePattern.CurrentValue);
                        }
                        pattObject = current.GetCurrentPattern(UIA_PatternIds.UIA_SelectionPatternId);
                        if (pattObject != null)
                        {
                            var selectionPattern = (IUIAutomationSelectionPattern)pattObject;
                            propertyValues.Add(selectionPattern.GetCurrentSelection().GetElement(0).CurrentName);
                        }

                    }
                    catch
                    {
                        Diagnostic.TraceError(TraceCategory.ADAPTERS, methodName + " : Error getting value for one of the automation elements because the object was in a bad state.");
                    }
                }
                else if (clickType == ClickByProperty.Name)
                {
                    propertyValues.Add(current.CurrentAutomationId);
                }
                if (CheckProperties(propertyValues, pattern, useRegex))
                {
                    if (checkRectangle)
                    {
                        var currentPoint = GetClickablePoint(current, handle);
                        currentPoint.X = currentPoint.X + target.ScreenRectangle.X;
                        currentPoint.Y = currentPoint.Y + target.ScreenRectangle.Y;

                        if(originalRectangle.Contains(currentPoint))
                        {
                            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{methodName} : Found matching element at location ({currentPoint.X}, {currentPoint.Y}) within the bounds " +
                                $"of the original target.");
                            return current;
                        }
                        Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{methodName} : Matching element at location ({currentPoint.X}, {currentPoint.Y}) is not within the bounds " +
                            $"of the original target and will be ignored.");
                    }
                    else
                    {
                        Diagnostic.TraceInfo(TraceCategory.ADAPTERS, methodName + " : Matching element found, not checking bounds");
                        return current;
                    }
                }
            }
            //Element not found that matched the given pattern
            return null;
        }

        private static bool IsLabeledByType(int controlType)
        {
            if (controlType == UIA_ControlTypeIds.UIA_TextControlTypeId ||
                controlType == UIA_ControlTypeIds.UIA_TabItemControlTypeId ||
                controlType == UIA_ControlTypeIds.UIA_MenuItemControlTypeId ||
                controlType == UIA_ControlTypeIds.UIA_TreeItemControlTypeId ||
                controlType == UIA_ControlTypeIds.UIA_RadioButtonControlTypeId ||
                controlType == UIA_ControlTypeIds.UIA_GroupControlTypeId ||
                controlType == UIA_ControlTypeIds.UIA_HyperlinkControlTypeId ||
                controlType == UIA_ControlTypeIds.UIA_PaneControlTypeId ||
                controlType == UIA_ControlTypeIds.UIA_CheckBoxControlTypeId ||
                controlType == UIA_ControlTypeIds.UIA_ButtonControlTypeId)
            {
                return false;
            }
            return true;
        }

        //Some elements have an inner e/w element that has the static text inside, i.e. Windows Settings>AutoCorrect tab, so we want to get the text content of the child elements not the static element containers
        private static bool IsContainerElement(IUIAutomationElement element)
        {
            var ct = element.CurrentControlType;
            //if statement is for Pane controls that also qualify as text container
            if(element.CurrentControlType == UIA_ControlTypeIds.UIA_PaneControlTypeId && element.FindAll(TreeScope.TreeScope_Descendants, UIAutomation.CreateTrueCondition()).Length > 0)
            {
                return true;
            }
            if(ct == UIA_ControlTypeIds.UIA_MenuBarControlTypeId ||
                ct == UIA_ControlTypeIds.UIA_StatusBarControlTypeId ||
                ct == UIA_ControlTypeIds.UIA_ToolBarControlTypeId ||
                ct == UIA_ControlTypeIds.UIA_TreeControlTypeId)
            {
                return true;    
            }
            return false;
        }

        private static bool CheckProperties(List<string> propertyValues, string pattern, bool useRegex)
        {
            var returnVal = false;
            foreach (var propertyValue in propertyValues)
            {
                if ((useRegex && Regex.IsMatch(propertyValue, pattern)) ||
                    (!useRegex && pattern.Equals(propertyValue)))
                {
                    returnVal = true;
                    break;
                }
            }
            return returnVal;
        }

        private static void Invert(IntPtr hwnd, RECT rect)
        {
            RECT rc = new RECT();
            IntPtr DC = IntPtr.Zero;
            try
            {
                DC = User.GetWindowDC(hwnd);

                rc.Left = rect.Left;
                rc.Top = rect.Top;
                rc.Right = rect.Right;
                rc.Bottom = rect.Top + HIGHLIGHT_BORDER_SIZE;
                User.InvertRect(DC, ref rc);

                rc.Left = rect.Left;
                rc.Top = rect.Top + HIGHLIGHT_BORDER_SIZE;
                rc.Right = rect.Left + HIGHLIGHT_BORDER_SIZE;
                rc.Bottom = rect.Bottom - HIGHLIGHT_BORDER_SIZE;
                User.InvertRect(DC, ref rc);

                rc.Left = rect.Right - HIGHLIGHT_BORDER_SIZE;
                rc.Top = rect.Top + HIGHLIGHT_BORDER_SIZE;
                rc.Right = rect.Right;
                rc.Bottom = rect.Bottom - HIGHLIGHT_BORDER_SIZE;
                User.InvertRect(DC, ref rc);

                rc.Left = rect.Left;
                rc.Top = rect.Bottom - HIGHLIGHT_BORDER_SIZE;
                rc.Right = rect.Right;
                rc.Bottom = rect.Bottom;
                User.InvertRect(DC, ref rc);
            }
            finally
            {
                User.ReleaseDC(hwnd, DC);
            }
        }

        private static bool ClickItem(IUIAutomationElement menu, int index)
        {
            //first i gotta get a list of menu items in the context menu...
            var itemCondition = UIAutomation.CreateAndCondition(
                    UIAutomation.CreatePropertyCondition(
                        UIA_PropertyIds.UIA_AutomationIdPropertyId, string.Empty),
                    UIAutomation.CreatePropertyCondition(
                        UIA_PropertyIds.UIA_ClassNamePropertyId, "MenuItem"));

            var elements = menu.FindAll(TreeScope.TreeScope_Children, itemCondition);

            if (index > elements.Length - 1)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, ClassName + ".ClickItem: Index provided is out of range ");
                return false;
            }

            var element = elements.GetElement(index);

            var isEnabled = element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_IsEnabledPropertyId);
            if (isEnabled == null)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS,  ClassName+".ClickItem: doesn't have IsEnabled property");
                return false;
            }

            if ((bool)isEnabled)
            {
                var invokePattern = element.GetCurrentPattern(UIA_PatternIds.UIA_InvokePatternId) as IUIAutomationInvokePattern;
                if (invokePattern != null)
                {
                    invokePattern.Invoke();
                    return true;
                }
            }
            return false;
        }

        private static bool ClickItem(IUIAutomationElement menu, string text)
        {
            var itemCondition = UIAutomation.CreateAndCondition(
                UIAutomation.CreatePropertyCondition(
                    UIA_PropertyIds.UIA_AutomationIdPropertyId,string.Empty),
                UIAutomation.CreatePropertyCondition(
                    UIA_PropertyIds.UIA_NamePropertyId, text));

            var elements = menu.FindAll(TreeScope.TreeScope_Children, itemCondition);

            if(elements.Length < 1)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, ClassName+".ClickItem:No item returned with that string value.");
                return false;
            }

            var element = elements.GetElement(0);

            var isEnabled = element.GetCurrentPropertyValue(UIA_PropertyIds.UIA_IsEnabledPropertyId);

            if(isEnabled == null)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, ClassName+ ".ClickItem: doesn't have IsEnabled property");
                return false;
            }
           
            if((bool)isEnabled)
            {
                var invokePattern = element.GetCurrentPattern(UIA_PatternIds.UIA_InvokePatternId) as IUIAutomationInvokePattern;
                if(invokePattern != null)
                {
                    invokePattern.Invoke();
                    return true;
                }
            }
            return false;
        }

        private static Rect BoundingRectangleToRect(object boundingRectangleValue)
        {
            var stringValues = boundingRectangleValue as double[];
            if (stringValues != null)
            {
                if (stringValues.Length == 4)
                {
                    var rect = new Rect
                            {
                                X = stringValues[0],
                                Y = stringValues[1],
                                Width = stringValues[2],
                                Height = stringValues[3]
                            };
                    return rect;
                }
            }

            return new Rect();
        }
        #endregion //private
    }
}
