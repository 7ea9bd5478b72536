/*
 * Menu item contract that does not extend IVirtualControl but repeats a subset of its members with
 * the same signatures. Unlike the other interfaces it sets no Guid, so its COM interface id is the
 * one the runtime derives from the type.
 */
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]

    public interface IVirtualMenuItem
    {
        void Attach(ref ObjectUri o);
        void Detach(ref ObjectUri o);

        string GetId(ref ObjectUri o);
        string GetName(ref ObjectUri o);
        string GetVirtualClassName(ref ObjectUri o);
        string GetFileReferences(ref ObjectUri o);

        string GetPath(ref ObjectUri o);
        /// <summary>
        /// Checked has only a getter here, though CheckedChanged and CheckStateChanged events are
        /// declared.
        /// </summary>
        bool GetChecked(ref ObjectUri o);
        bool GetEnabled(ref ObjectUri o);
        void SetEnabled(ref ObjectUri o, bool value);
        void Hide(ref ObjectUri o);
        void Show(ref ObjectUri o);
        string GetText(ref ObjectUri o);

        [IpcAsync]
        event VirtualEventDelegate Click;
        [IpcAsync]
        event VirtualEventDelegate Clicking;
        [IpcAsync]
        event VirtualEventDelegate EnabledChanged;
        [IpcAsync]
        event VirtualEventDelegate CheckedChanged;
        [IpcAsync]
        event VirtualEventDelegate CheckStateChanged;

        void PerformClick(ref ObjectUri o);
    }
}
