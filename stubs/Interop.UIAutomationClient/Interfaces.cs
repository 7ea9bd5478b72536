// Stands in for Interop.UIAutomationClient.dll: the interfaces of Windows UI Automation's COM API.
// UIAutomationCore implements them through COM, which this machine does not have; here they are plain
// interfaces with the members the product calls.
using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    public interface IUIAutomation
    {
        int CompareElements(IUIAutomationElement el1, IUIAutomationElement el2);
        IUIAutomationElement GetRootElement();
        IUIAutomationElement ElementFromHandle(IntPtr hwnd);
        IUIAutomationElement ElementFromPoint(tagPOINT pt);
        IUIAutomationElement GetFocusedElement();
        IUIAutomationTreeWalker ControlViewWalker { get; }
        IUIAutomationTreeWalker RawViewWalker { get; }
        IUIAutomationCacheRequest CreateCacheRequest();
        IUIAutomationCondition CreateTrueCondition();
        IUIAutomationCondition CreatePropertyCondition(int propertyId, object value);
        IUIAutomationCondition CreateAndCondition(IUIAutomationCondition condition1, IUIAutomationCondition condition2);
        void AddAutomationEventHandler(int eventId, IUIAutomationElement element, TreeScope scope, IUIAutomationCacheRequest cacheRequest, IUIAutomationEventHandler handler);
        void RemoveAutomationEventHandler(int eventId, IUIAutomationElement element, IUIAutomationEventHandler handler);
        void AddFocusChangedEventHandler(IUIAutomationCacheRequest cacheRequest, IUIAutomationFocusChangedEventHandler handler);
        void RemoveFocusChangedEventHandler(IUIAutomationFocusChangedEventHandler handler);
        object ReservedNotSupportedValue { get; }
    }

    public interface IUIAutomationCacheRequest
    {
        void AddProperty(int propertyId);
        void AddPattern(int patternId);
    }

    public interface IUIAutomationCondition
    {
    }

    public interface IUIAutomationElement
    {
        void SetFocus();
        int[] GetRuntimeId();
        IUIAutomationElement FindFirst(TreeScope scope, IUIAutomationCondition condition);
        IUIAutomationElementArray FindAll(TreeScope scope, IUIAutomationCondition condition);
        object GetCurrentPropertyValue(int propertyId);
        object GetCurrentPropertyValueEx(int propertyId, int ignoreDefaultValue);
        object GetCurrentPattern(int patternId);
        int GetClickablePoint(out tagPOINT clickable);
        int CurrentProcessId { get; }
        int CurrentControlType { get; }
        string CurrentLocalizedControlType { get; }
        string CurrentName { get; }
        int CurrentHasKeyboardFocus { get; }
        int CurrentIsKeyboardFocusable { get; }
        int CurrentIsEnabled { get; }
        string CurrentAutomationId { get; }
        string CurrentClassName { get; }
        string CurrentHelpText { get; }
        int CurrentIsPassword { get; }
        IntPtr CurrentNativeWindowHandle { get; }
        int CurrentIsOffscreen { get; }
        string CurrentFrameworkId { get; }
        tagRECT CurrentBoundingRectangle { get; }
        IUIAutomationElement CurrentLabeledBy { get; }
    }

    public interface IUIAutomationElementArray
    {
        int Length { get; }
        IUIAutomationElement GetElement(int index);
    }

    public interface IUIAutomationEventHandler
    {
        void HandleAutomationEvent(IUIAutomationElement sender, int eventId);
    }

    public interface IUIAutomationFocusChangedEventHandler
    {
        void HandleFocusChangedEvent(IUIAutomationElement sender);
    }

    public interface IUIAutomationExpandCollapsePattern
    {
        void Expand();
        void Collapse();
        ExpandCollapseState CurrentExpandCollapseState { get; }
    }

    public interface IUIAutomationInvokePattern
    {
        void Invoke();
    }

    public interface IUIAutomationSelectionItemPattern
    {
        void Select();
        void AddToSelection();
        void RemoveFromSelection();
        int CurrentIsSelected { get; }
        IUIAutomationElement CurrentSelectionContainer { get; }
    }

    public interface IUIAutomationSelectionPattern
    {
        IUIAutomationElementArray GetCurrentSelection();
        int CurrentCanSelectMultiple { get; }
        int CurrentIsSelectionRequired { get; }
    }

    public interface IUIAutomationSelectionPattern2 : IUIAutomationSelectionPattern
    {
        IUIAutomationElement CurrentFirstSelectedItem { get; }
        IUIAutomationElement CurrentLastSelectedItem { get; }
        IUIAutomationElement CurrentCurrentSelectedItem { get; }
        int CurrentItemCount { get; }
    }

    public interface IUIAutomationTextPattern
    {
        IUIAutomationTextRange DocumentRange { get; }
    }

    public interface IUIAutomationTextRange
    {
        string GetText(int maxLength);
    }

    public interface IUIAutomationTogglePattern
    {
        void Toggle();
        ToggleState CurrentToggleState { get; }
    }

    public interface IUIAutomationTreeWalker
    {
        IUIAutomationElement GetParentElement(IUIAutomationElement element);
        IUIAutomationElement GetFirstChildElement(IUIAutomationElement element);
        IUIAutomationElement GetLastChildElement(IUIAutomationElement element);
        IUIAutomationElement GetNextSiblingElement(IUIAutomationElement element);
        IUIAutomationElement GetPreviousSiblingElement(IUIAutomationElement element);
    }

    public interface IUIAutomationValuePattern
    {
        void SetValue(string val);
        string CurrentValue { get; }
        int CurrentIsReadOnly { get; }
    }
}
