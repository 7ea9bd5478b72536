/*
 * Builds recording UIElement snapshots from UI Automation elements, using either the managed
 * AutomationElement (Create) or the COM IUIAutomationElement (CreateCom). Each path copies
 * identity, control type, bounds, window handle, value and selection support, and can optionally
 * record the chain of ancestors. It then classifies the element: elements of two browser processes
 * become web elements named after their page, and all others become Windows elements named after
 * their executable. CreateCom stores the COM automation object in a field that its hierarchy walk
 * depends on, so that walk works only after CreateCom has set it.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using Torrovio.RASL.Design.Recording.Models;
using Torrovio.Shared;
using Torrovio.Design;
using Torrovio.RaltaRix;
using UIAutomationClient;

namespace Torrovio.RASL.Design.Recording.Services
{
    using UIElement = Torrovio.RASL.Design.Recording.Models.UIElement;
    using ControlType = System.Windows.Automation.ControlType;

   [ExcludeFromCodeCoverage]
    [Service(typeof(IUIElementFactory), ServiceType.LOCAL)]
    public class UIElementFactory : IUIElementFactory
    {
        private readonly ILogger mLogger;
        private IUIAutomation mAutomation;

        public UIElementFactory(ILogger logger)
        {
            mLogger = logger;
        }

        /// <summary>
        /// Ancestor snapshots for Hierarchy are created with addHierarchy false. They therefore
        /// carry no hierarchy of their own, and each one's AppName depends only on its own process
        /// and control type.
        /// </summary>
        public UIElement Create(AutomationElement element, bool addHierarchy = true)
        {
            if(element == null)
                throw new ArgumentNullException(nameof(element));

            var controlType = element.Current.ControlType;
            UIElement uiElement = new UIElement(element)
            {
                Id = element.Current.AutomationId,
                Name = element.Current.Name,
                ClassName = element.Current.ClassName,
                ControlTypeId = controlType.Id,
                ControlTypeName = element.Current.ControlType.LocalizedControlType,
                ExePath = GetExePath(element.Current.ProcessId),
                Hwnd = new IntPtr(element.Current.NativeWindowHandle),
                HelpText = element.Current.HelpText,
                IsPassword = element.Current.IsPassword,
                Rect = element.Current.BoundingRectangle,
                Value = GetValue(element)?.ToString(),
                IsMultiSelect = SupportsMultipleSelection(element)
            };

            if (addHierarchy)
                UpdateHierarchy(uiElement, element);

            uiElement.ProcessId = element.Current.ProcessId;
            // GetExePath returns null when the process can't be read. In that case exeName is null
            // too, and so is a desktop element's AppName.
            var exeName = Path.GetFileNameWithoutExtension(uiElement.ExePath);
            if (string.Equals(exeName, "Chrome", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(exeName, "msedge", StringComparison.OrdinalIgnoreCase))
            {
                uiElement.Technology = TechnologyType.Web;
                // The Document element holds the page address. When it parses as an absolute http
                // or https URI, only its host is kept; otherwise the raw value is used. Without a
                // Document element, AppName stays unset.
                var documentElement = GetElementOfType(uiElement, ControlType.Document);
                if (documentElement != null)
                {
                    uiElement.AppName = documentElement.Value;
                    if (Uri.TryCreate(documentElement.Value, UriKind.Absolute, out var uri) &&
                        (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                        uiElement.AppName = uri.Host;
                }
            }
            else
            {
                // For example, an executable path ending in tool.exe gives the AppName tool.
                uiElement.AppName = exeName;
                uiElement.Technology = TechnologyType.Windows;
            }

            return uiElement;
        }

        public UIElement CreateCom(IUIAutomation comAutomation, IUIAutomationElement element, bool addHierarchy = true)
        {
            if (element is null)
                throw new ArgumentNullException(nameof(element));

            // Stored for UpdateHierarchyCom, which walks up through parents using this object's
            // control-view walker.
            mAutomation = comAutomation;
            UIElement uiElement = new UIElement(element)
            {
                Id = element.CurrentAutomationId,
                Name = element.CurrentName,
                ClassName = element.CurrentClassName,
                ControlTypeId = element.CurrentControlType,
                ControlTypeName = element.CurrentLocalizedControlType,
                ProcessId = element.CurrentProcessId,
                ExePath = GetExePath(element.CurrentProcessId),
                Hwnd = element.CurrentNativeWindowHandle,
                HelpText = element.CurrentHelpText,
                IsPassword = Convert.ToBoolean(element.CurrentIsPassword),
                Rect = ParseRectangle(element),
                Value = Convert.ToBoolean(element.CurrentIsPassword) ? null : GetComValue(element),
                IsMultiSelect = SupportsComMultipleSelection(element)
            };

            if (addHierarchy)
                UpdateHierarchyCom(uiElement, element);

            uiElement.ProcessId = element.CurrentProcessId;
            var exeName = Path.GetFileNameWithoutExtension(uiElement.ExePath);
            if (string.Equals(exeName, "Chrome", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(exeName, "msedge", StringComparison.OrdinalIgnoreCase))
            {
                uiElement.Technology = TechnologyType.Web;
                var documentElement = GetElementOfType(uiElement, ControlType.Document);
                if (documentElement != null)
                {
                    uiElement.AppName = documentElement.Value;
                    if (Uri.TryCreate(documentElement.Value, UriKind.Absolute, out var uri) &&
                        (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                        uiElement.AppName = uri.Host;
                }
            }
            else
            {
                uiElement.AppName = exeName;
                uiElement.Technology = TechnologyType.Windows;
            }

            return uiElement;
        }

        /// <summary>
        /// Reads CanSelectMultiple from SelectionPattern2, and elements without that pattern count
        /// as single-select.
        /// </summary>
        private bool SupportsComMultipleSelection(IUIAutomationElement element)
        {
            IUIAutomationSelectionPattern2 pattern =
                element.GetCurrentPattern(UIA_PatternIds.UIA_SelectionPattern2_Id) as IUIAutomationSelectionPattern2;
            if (pattern is null)
                return false;

            return Convert.ToBoolean(pattern.CurrentCanSelectMultiple);
        }

        /// <summary>
        /// Prefers the value pattern, then the full text of the text pattern, where -1 means no
        /// length limit. Returns an empty string when neither pattern applies or when reading
        /// throws, and logs the exception.
        /// </summary>
        private string GetComValue(IUIAutomationElement element)
        {
            try
            {
                if (element.GetCurrentPattern(UIA_PatternIds.UIA_ValuePatternId) is IUIAutomationValuePattern valuePattern)
                    return valuePattern.CurrentValue;

                if (element.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId) is IUIAutomationTextPattern textPattern)
                    return textPattern.DocumentRange.GetText(-1);

                if (element.GetCurrentPattern(UIA_PatternIds.UIA_TextPatternId) is IUIAutomationTextPattern)
                {
                    if (element.GetCurrentPattern(UIA_PatternIds.UIA_SelectionItemPatternId) is IUIAutomationSelectionItemPattern selectionItemPattern)
                    {
                        if (selectionItemPattern.CurrentIsSelected > 0)
                        {
                            if (element.GetCurrentPattern(UIA_PatternIds.UIA_SelectionPattern2_Id) is IUIAutomationSelectionPattern2 selectionPattern &&
                                selectionPattern.CurrentItemCount > 0)
                                return selectionPattern.CurrentFirstSelectedItem.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                mLogger.LogError<UIElementFactory>(StudioLoggerConsts.AI, ex, "Exception while getting Com value for an element.");
            }

            return "";
        }

        ///<summary>
        /// Parses tagRECT into Windows.Rect for compatibility with Rect struct.
        /// </summary>
        /// <param name="element">IUIAutomationElement to parse into Rect structure.</param>
        private Rect ParseRectangle(IUIAutomationElement element)
        {
            // Clamps negative widths or heights to zero because Rect rejects negative sizes, so a
            // rectangle with left 50 and right 40 gets width 0.
            tagRECT rect = element.CurrentBoundingRectangle;
            return new Rect(rect.left, rect.top, Math.Max(0, rect.right - rect.left), Math.Max(0, rect.bottom - rect.top));
        }

        /// <summary>
        /// Inserts each snapshot at the front while climbing to the root, so Hierarchy ends up
        /// ordered root first and ends with the element itself.
        /// </summary>
        private void UpdateHierarchy(UIElement uiElement, AutomationElement element)
        {
            while (element != null)
            {
                uiElement.Hierarchy.Insert(0, Create(element, false));
                element = TreeWalker.ControlViewWalker.GetParent(element);
            }
        }

        // Adds the hierarchy for the COM controls.
        private void UpdateHierarchyCom(UIElement uiElement, IUIAutomationElement element)
        {
            // Builds the same root-first chain as UpdateHierarchy, ending with the element itself.
            while (element != null)
            {
                uiElement.Hierarchy.Insert(0, CreateCom(mAutomation, element, false));
                element = mAutomation.ControlViewWalker.GetParentElement(element);
            }
        }

        /// <summary>
        /// Checks the element first, then its Hierarchy from the root down, so the outermost
        /// matching ancestor wins. With an empty hierarchy, only the element itself is checked.
        /// </summary>
        private UIElement GetElementOfType(UIElement element, ControlType controlType)
        {
            if (element.ControlTypeId == controlType.Id) return element;
            foreach (var item in element.Hierarchy)
            {
                if (item.ControlTypeId == controlType.Id) return item;
            }
            return null;
        }

        /// <summary>
        /// Any failure, such as an exited process or one whose modules can't be read, yields null.
        /// </summary>
        private string GetExePath(int processId)
        {
            try
            {
                var proc = System.Diagnostics.Process.GetProcessById(processId);
                return proc.MainModule.FileName;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for a null or password element, and for elements with neither a value
        /// pattern nor a text pattern.
        /// </summary>
        private object GetValue(AutomationElement element)
        {
            if (element == null)
                return null;

            if (element.Current.IsPassword)
                return null;

            // a) Try ValuePattern and read Value
            if (element.TryGetCurrentPattern(ValuePattern.Pattern, out object patternObj))
            {
                var valuePattern = (ValuePattern)patternObj;
                return valuePattern.Current.Value;
            }

            // No ValuePattern --> Element doesn't support value
            // b) Try TextPattern and get the textual content
            if (element.TryGetCurrentPattern(TextPattern.Pattern, out patternObj))
            {
                if (patternObj is TextPattern textPattern)
                {
                    return textPattern.DocumentRange.GetText(-1);
                }
            }

           
            return null;
        }

        /// <summary>
        /// Elements without a selection pattern are treated as single-select.
        /// </summary>
        private bool SupportsMultipleSelection(AutomationElement element)
        {
            if (element.TryGetCurrentPattern(SelectionPattern.Pattern, out object patternObj))
            {
                var selectionPattern = (SelectionPattern)patternObj;
                return selectionPattern.Current.CanSelectMultiple;
            }
            return false;
        }
    }
}
