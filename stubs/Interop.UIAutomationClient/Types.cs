// Stands in for Interop.UIAutomationClient.dll: the structs, enums, identifier constants and the CUIAutomation
// class of Windows UI Automation's COM API. The identifiers carry the values UIAutomationClient.h gives them.
using System;
using System.Runtime.InteropServices;

namespace UIAutomationClient
{
    [StructLayout(LayoutKind.Sequential)]
    public struct tagPOINT
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct tagRECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [Flags]
    public enum TreeScope
    {
        TreeScope_None = 0,
        TreeScope_Element = 1,
        TreeScope_Children = 2,
        TreeScope_Descendants = 4,
        TreeScope_Subtree = 7,
        TreeScope_Parent = 8,
        TreeScope_Ancestors = 16,
    }

    public enum ToggleState
    {
        ToggleState_Off = 0,
        ToggleState_On = 1,
        ToggleState_Indeterminate = 2,
    }

    public enum ExpandCollapseState
    {
        ExpandCollapseState_Collapsed = 0,
        ExpandCollapseState_Expanded = 1,
        ExpandCollapseState_PartiallyExpanded = 2,
        ExpandCollapseState_LeafNode = 3,
    }

    /// <summary>The UI Automation COM class. It is served by UIAutomationCore.dll through COM, which this machine lacks,
    /// so creating it fails as it does on a machine where the class is not registered.</summary>
    public class CUIAutomationClass : IUIAutomation
    {
        public CUIAutomationClass()
        {
            throw new COMException("Class not registered: UI Automation (CUIAutomation) needs Windows COM.", unchecked((int)0x80040154));
        }

        // The constructor never returns, so no instance exists to answer these.
        public virtual int CompareElements(IUIAutomationElement el1, IUIAutomationElement el2) => throw new InvalidOperationException();
        public virtual IUIAutomationElement GetRootElement() => throw new InvalidOperationException();
        public virtual IUIAutomationElement ElementFromHandle(IntPtr hwnd) => throw new InvalidOperationException();
        public virtual IUIAutomationElement ElementFromPoint(tagPOINT pt) => throw new InvalidOperationException();
        public virtual IUIAutomationElement GetFocusedElement() => throw new InvalidOperationException();
        public virtual IUIAutomationTreeWalker ControlViewWalker => throw new InvalidOperationException();
        public virtual IUIAutomationTreeWalker RawViewWalker => throw new InvalidOperationException();
        public virtual IUIAutomationCacheRequest CreateCacheRequest() => throw new InvalidOperationException();
        public virtual IUIAutomationCondition CreateTrueCondition() => throw new InvalidOperationException();
        public virtual IUIAutomationCondition CreatePropertyCondition(int propertyId, object value) => throw new InvalidOperationException();
        public virtual IUIAutomationCondition CreateAndCondition(IUIAutomationCondition condition1, IUIAutomationCondition condition2) => throw new InvalidOperationException();
        public virtual void AddAutomationEventHandler(int eventId, IUIAutomationElement element, TreeScope scope, IUIAutomationCacheRequest cacheRequest, IUIAutomationEventHandler handler) => throw new InvalidOperationException();
        public virtual void RemoveAutomationEventHandler(int eventId, IUIAutomationElement element, IUIAutomationEventHandler handler) => throw new InvalidOperationException();
        public virtual void AddFocusChangedEventHandler(IUIAutomationCacheRequest cacheRequest, IUIAutomationFocusChangedEventHandler handler) => throw new InvalidOperationException();
        public virtual void RemoveFocusChangedEventHandler(IUIAutomationFocusChangedEventHandler handler) => throw new InvalidOperationException();
        public virtual object ReservedNotSupportedValue => throw new InvalidOperationException();
    }

    public abstract class UIA_ControlTypeIds
    {
        public const int UIA_ButtonControlTypeId = 50000;
        public const int UIA_CalendarControlTypeId = 50001;
        public const int UIA_CheckBoxControlTypeId = 50002;
        public const int UIA_ComboBoxControlTypeId = 50003;
        public const int UIA_EditControlTypeId = 50004;
        public const int UIA_HyperlinkControlTypeId = 50005;
        public const int UIA_ImageControlTypeId = 50006;
        public const int UIA_ListItemControlTypeId = 50007;
        public const int UIA_ListControlTypeId = 50008;
        public const int UIA_MenuControlTypeId = 50009;
        public const int UIA_MenuBarControlTypeId = 50010;
        public const int UIA_MenuItemControlTypeId = 50011;
        public const int UIA_ProgressBarControlTypeId = 50012;
        public const int UIA_RadioButtonControlTypeId = 50013;
        public const int UIA_ScrollBarControlTypeId = 50014;
        public const int UIA_SliderControlTypeId = 50015;
        public const int UIA_SpinnerControlTypeId = 50016;
        public const int UIA_StatusBarControlTypeId = 50017;
        public const int UIA_TabControlTypeId = 50018;
        public const int UIA_TabItemControlTypeId = 50019;
        public const int UIA_TextControlTypeId = 50020;
        public const int UIA_ToolBarControlTypeId = 50021;
        public const int UIA_ToolTipControlTypeId = 50022;
        public const int UIA_TreeControlTypeId = 50023;
        public const int UIA_TreeItemControlTypeId = 50024;
        public const int UIA_CustomControlTypeId = 50025;
        public const int UIA_GroupControlTypeId = 50026;
        public const int UIA_ThumbControlTypeId = 50027;
        public const int UIA_DataGridControlTypeId = 50028;
        public const int UIA_DataItemControlTypeId = 50029;
        public const int UIA_DocumentControlTypeId = 50030;
        public const int UIA_SplitButtonControlTypeId = 50031;
        public const int UIA_WindowControlTypeId = 50032;
        public const int UIA_PaneControlTypeId = 50033;
        public const int UIA_HeaderControlTypeId = 50034;
        public const int UIA_HeaderItemControlTypeId = 50035;
        public const int UIA_TableControlTypeId = 50036;
        public const int UIA_TitleBarControlTypeId = 50037;
        public const int UIA_SeparatorControlTypeId = 50038;
        public const int UIA_SemanticZoomControlTypeId = 50039;
        public const int UIA_AppBarControlTypeId = 50040;
    }

    public abstract class UIA_PatternIds
    {
        public const int UIA_InvokePatternId = 10000;
        public const int UIA_SelectionPatternId = 10001;
        public const int UIA_ValuePatternId = 10002;
        public const int UIA_RangeValuePatternId = 10003;
        public const int UIA_ScrollPatternId = 10004;
        public const int UIA_ExpandCollapsePatternId = 10005;
        public const int UIA_GridPatternId = 10006;
        public const int UIA_GridItemPatternId = 10007;
        public const int UIA_MultipleViewPatternId = 10008;
        public const int UIA_WindowPatternId = 10009;
        public const int UIA_SelectionItemPatternId = 10010;
        public const int UIA_DockPatternId = 10011;
        public const int UIA_TablePatternId = 10012;
        public const int UIA_TableItemPatternId = 10013;
        public const int UIA_TextPatternId = 10014;
        public const int UIA_TogglePatternId = 10015;
        public const int UIA_TransformPatternId = 10016;
        public const int UIA_ScrollItemPatternId = 10017;
        public const int UIA_LegacyIAccessiblePatternId = 10018;
        public const int UIA_ItemContainerPatternId = 10019;
        public const int UIA_VirtualizedItemPatternId = 10020;
        public const int UIA_SynchronizedInputPatternId = 10021;
        public const int UIA_TextPattern2Id = 10024;
        public const int UIA_SelectionPattern2Id = 10034;
        public const int UIA_SelectionPattern2_Id = 10034;
    }

    public abstract class UIA_PropertyIds
    {
        public const int UIA_RuntimeIdPropertyId = 30000;
        public const int UIA_BoundingRectanglePropertyId = 30001;
        public const int UIA_ProcessIdPropertyId = 30002;
        public const int UIA_ControlTypePropertyId = 30003;
        public const int UIA_LocalizedControlTypePropertyId = 30004;
        public const int UIA_NamePropertyId = 30005;
        public const int UIA_AcceleratorKeyPropertyId = 30006;
        public const int UIA_AccessKeyPropertyId = 30007;
        public const int UIA_HasKeyboardFocusPropertyId = 30008;
        public const int UIA_IsKeyboardFocusablePropertyId = 30009;
        public const int UIA_IsEnabledPropertyId = 30010;
        public const int UIA_AutomationIdPropertyId = 30011;
        public const int UIA_ClassNamePropertyId = 30012;
        public const int UIA_HelpTextPropertyId = 30013;
        public const int UIA_ClickablePointPropertyId = 30014;
        public const int UIA_CulturePropertyId = 30015;
        public const int UIA_IsControlElementPropertyId = 30016;
        public const int UIA_IsContentElementPropertyId = 30017;
        public const int UIA_LabeledByPropertyId = 30018;
        public const int UIA_IsPasswordPropertyId = 30019;
        public const int UIA_NativeWindowHandlePropertyId = 30020;
        public const int UIA_ItemTypePropertyId = 30021;
        public const int UIA_IsOffscreenPropertyId = 30022;
        public const int UIA_OrientationPropertyId = 30023;
        public const int UIA_FrameworkIdPropertyId = 30024;
        public const int UIA_ValueValuePropertyId = 30045;
        public const int UIA_AriaRolePropertyId = 30101;
        public const int UIA_AriaPropertiesPropertyId = 30102;
        public const int UIA_IsDialogPropertyId = 30174;
    }

    public abstract class UIA_EventIds
    {
        public const int UIA_ToolTipOpenedEventId = 20000;
        public const int UIA_ToolTipClosedEventId = 20001;
        public const int UIA_StructureChangedEventId = 20002;
        public const int UIA_MenuOpenedEventId = 20003;
        public const int UIA_AutomationPropertyChangedEventId = 20004;
        public const int UIA_AutomationFocusChangedEventId = 20005;
        public const int UIA_AsyncContentLoadedEventId = 20006;
        public const int UIA_MenuClosedEventId = 20007;
        public const int UIA_LayoutInvalidatedEventId = 20008;
        public const int UIA_Invoke_InvokedEventId = 20009;
        public const int UIA_Window_WindowOpenedEventId = 20016;
        public const int UIA_Window_WindowClosedEventId = 20017;
    }
}
