/*
 * Base COM-visible contract that most control interfaces here extend. Every member takes the
 * target's ObjectUri by reference as its first argument, so one interface instance can serve many
 * controls, and the callee can update the caller's struct. The members group meta-API calls that
 * pass values as strings, capability flags, Xray and identity queries, geometry, child lookup,
 * input actions and events, and nearly all the events carry IpcAsync. Several derived interfaces
 * add overloads, such as PerformClick with an index or a path, so an implementer must supply both
 * forms.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("904F8EAA-36EE-4d0b-9A17-87ABC339CED6")]
    public interface IVirtualControl
    {
        string GetMembersJson(ref ObjectUri o, bool properties, bool methods, bool events);
        string GetMembersJsonByType(ref ObjectUri o, string typeName, bool properties, bool methods, bool events);
        string GetNativeType(ref ObjectUri o);
        string GetNativeVersion(ref ObjectUri o);
        /// <summary>
        /// Indexer arguments travel as one string rather than as typed values, and so do the values
        /// of SetProperty and the parameters of InvokeMethod.
        /// </summary>
        string GetIndexValue(ref ObjectUri o, ulong handle, string indexerParamsJson);

        void SubscribeToEvent(ref ObjectUri o, ulong handle, string eventName);
        void UnsubscribeFromEvent(ref ObjectUri o, ulong handle, string eventName);

        /// <summary>
        /// Instance members take a ulong handle next to the ObjectUri; the static forms take a type
        /// name instead and no handle.
        /// </summary>
        string GetProperty(ref ObjectUri o, ulong handle, string propertyName);
        string GetStaticProperty(ref ObjectUri o, string typeName, string propertyName);

        string SetProperty(ref ObjectUri o, ulong handle, string propertyName, string valueJson);
        string SetStaticProperty(ref ObjectUri o, string typeName, string propertyName, string valueJson);

        string InvokeMethod(ref ObjectUri o, ulong handle, string methodName, string paramsJson);
        string InvokeStaticMethod(ref ObjectUri o, string typeName, string methodName, string paramsJson);
        string CreateRemoteInstance(ref ObjectUri o, string methodName, string paramsJson);

        void DereferenceObject(ref ObjectUri o, ulong handle);

        /// <summary>
        /// Read-only bool capability queries; none of them has a setter.
        /// </summary>
        bool GetNativeSupportsScreenRectangle(ref ObjectUri o);
        bool GetCanActivateTopLevelForm(ref ObjectUri o);
        bool GetSupportsDirectHighlighting(ref ObjectUri o);
        bool GetSupportsGetControlAtPoint(ref ObjectUri o);
        bool GetSupportsDynamicTargetDiscovery(ref ObjectUri o);

        bool GetXrayInUse(ref ObjectUri o);
        string GetXrayContainerUniqueIdentifier(ref ObjectUri o);
        string GetXrayContainerUniqueIdentifierNativePropertyName(ref ObjectUri o);
        string GetXrayRelativePositions(ref ObjectUri o);
        string GetXrayAttributePath(ref ObjectUri o);
        void Attach(ref ObjectUri o);
        void Detach(ref ObjectUri o);
        string GetName(ref ObjectUri o);
        string GetId(ref ObjectUri o);
        int GetTorrovioId(ref ObjectUri o);
        string GetXrayGuid(ref ObjectUri o);
        bool GetIsXrayClone(ref ObjectUri o);
        string GetPropertyValues(ref ObjectUri o);
        string GetVirtualClassName(ref ObjectUri o);

        string GetText(ref ObjectUri o);
        void SetText(ref ObjectUri o, string value);
        /// <summary>
        /// The window handle comes back as an int; IVirtualControlWindowHost adds GetWindowHwnd,
        /// which returns a UInt64.
        /// </summary>
        int GetWindowHandle(ref ObjectUri o);
        /// <summary>
        /// Rectangle values come from System.Drawing, and SetBounds takes the rectangle by
        /// reference, just as it takes the ObjectUri.
        /// </summary>
        Rectangle GetBounds(ref ObjectUri o);
        void SetBounds(ref ObjectUri o, ref Rectangle value);
        Rectangle GetClientRectangle(ref ObjectUri o);
        Rectangle GetScreenRectangle(ref ObjectUri o);
        int GetTop(ref ObjectUri o);
        void SetTop(ref ObjectUri o, int value);
        /// <summary>
        /// Bottom and Right have only getters, so moving or resizing goes through Top, Left,
        /// Height, Width or SetBounds.
        /// </summary>
        int GetBottom(ref ObjectUri o);
        int GetLeft(ref ObjectUri o);
        void SetLeft(ref ObjectUri o, int value);
        int GetRight(ref ObjectUri o);
        int GetHeight(ref ObjectUri o);
        void SetHeight(ref ObjectUri o, int value);
        int GetWidth(ref ObjectUri o);
        void SetWidth(ref ObjectUri o, int value);
        bool GetVisible(ref ObjectUri o);
        void SetVisible(ref ObjectUri o, bool value);
        bool GetEnabled(ref ObjectUri o);
        void SetEnabled(ref ObjectUri o, bool value);

        /// <summary>
        /// These return IVirtualControl references, whereas GetLabels returns ObjectUri values; the
        /// array form also takes includeNestedControls.
        /// </summary>
        IVirtualControl[] GetUntrackedChildControls(ref ObjectUri o);
        IVirtualControl[] GetControlAtPointWithMissingAncestry(ref ObjectUri o, int x, int y, bool includeNestedControls);
        IVirtualControl GetControlAtPoint(ref ObjectUri o, int x, int y);

        void Highlight(ref ObjectUri o);
        void UnHighlight(ref ObjectUri o);
        bool GetFocused(ref ObjectUri o);
        void Activate(ref ObjectUri o);
        void Focus(ref ObjectUri o);
        string GetFileReferences(ref ObjectUri o);
        string GetTextBuffer(ref ObjectUri o, int bufferSize);
        void Hide(ref ObjectUri o);
        /// <summary>
        /// The plain click methods return void and take no semaphore; the XY forms add integer x
        /// and y coordinates.
        /// </summary>
        void PerformClick(ref ObjectUri o);
        void PerformClickXY(ref ObjectUri o, int x, int y);
        void PerformDoubleClick(ref ObjectUri o);
        void PerformDoubleClickXY(ref ObjectUri o, int x, int y);
        void PerformRightClick(ref ObjectUri o);
        void PerformRightClickXY(ref ObjectUri o, int x, int y);

        /// <summary>
        /// The synchronous click variants take a semaphore string as their last argument, return
        /// bool and carry IpcAsync; SendKeys takes the same trailing semaphore but returns void.
        /// </summary>
        [IpcAsync]
        bool PerformSynchronousClick(ref ObjectUri o, String semaphore);
        [IpcAsync]
        bool PerformSynchronousClickXY(ref ObjectUri o, int x, int y, String semaphore);
        [IpcAsync]
        bool PerformSynchronousDoubleClick(ref ObjectUri o, String semaphore);
        [IpcAsync]
        bool PerformSynchronousDoubleClickXY(ref ObjectUri o, int x, int y, String semaphore);
        [IpcAsync]
        bool PerformSynchronousRightClick(ref ObjectUri o, String semaphore);
        [IpcAsync]
        bool PerformSynchronousRightClickXY(ref ObjectUri o, int x, int y, String semaphore);
        [IpcAsync]
        void SendKeys(ref ObjectUri o, string keys, String semaphore);

        void Show(ref ObjectUri o);
        void ShowContextMenu(ref ObjectUri o);
        void ShowContextMenuXY(ref ObjectUri o, int x, int y);
        /// <summary>
        /// Takes peer ObjectUri values, a LocationMode and an integer tolerance, and returns
        /// ObjectUri values that can be passed straight back as the o argument of these members.
        /// </summary>
        ObjectUri[] GetLabels(ref ObjectUri o, ObjectUri[] peers, LocationMode mode, int tolerance);

        /// <summary>
        /// Every event below carries IpcAsync; the delegate type changes by event among mouse, key,
        /// key press, cut/copy/paste and plain forms.
        /// </summary>
        [IpcAsync]
        event VirtualTorrovioIdChangedEventDelegate TorrovioIdChanged;

        [IpcAsync]
        event VirtualDiscoveredEventDelegate DiscoveredEventFired;

        [IpcAsync]
        event VirtualEventDelegate HierarchyModified;

        [IpcAsync]
        event VirtualEventDelegate Click;
        [IpcAsync]
        event VirtualEventDelegate Clicking;
        [IpcAsync]
        event VirtualEventDelegate DoubleClick;
        [IpcAsync]
        event VirtualEventDelegate DoubleClicking;
        [IpcAsync]
        event VirtualEventDelegate RightClick;
        [IpcAsync]
        event VirtualEventDelegate RightClicking;
        [IpcAsync]
        event VirtualMouseEventDelegate MouseUp;
        [IpcAsync]
        event VirtualMouseEventDelegate MouseDown;
        [IpcAsync]
        event VirtualKeyEventDelegate KeyDown;
        [IpcAsync]
        event VirtualKeyEventDelegate KeyUp;
        [IpcAsync]
        event VirtualKeyPressEventDelegate KeyPress;
        [IpcAsync]
        event VirtualEventDelegate EnabledChanged;
        [IpcAsync]
        event VirtualEventDelegate GotFocus;
        [IpcAsync]
        event VirtualEventDelegate LostFocus;
        [IpcAsync]
        event VirtualEventDelegate TextChanged;
        [IpcAsync]
        event VirtualEventDelegate VisibleChanged;
        [IpcAsync]
        event VirtualEventDelegate Hidden;
        [IpcAsync]
        event VirtualEventDelegate Shown;
        [IpcAsync]
        event VirtualCutCopyPasteEventDelegate Cut;
        [IpcAsync]
        event VirtualCutCopyPasteEventDelegate Copy;
        [IpcAsync]
        event VirtualCutCopyPasteEventDelegate Paste;
    }
}
