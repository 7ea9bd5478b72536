/*
 * Core contract for a target. A target is a comparable component that attaches to and detaches
 * from a control, and it exposes its identity, text, value and duration. It also reports its place
 * among parent targets, containers, processes and root windows. Lifecycle events fire around
 * attaching, detaching, initialization and reparenting, and interrogation suspension and dialog
 * requests are passed on through events.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace RaltaRix.Adapters
{
    public interface ITarget : IComponent, ITargetBase, IComparable
    {
        /// <summary>
        /// Two synchronization handles are exposed: this Mutex, which the acquiring thread must
        /// release, and the plain SyncRoot object below.
        /// </summary>
        Mutex TargetLock { get; }
        IControl Control { get; }
        bool IsAttached { get; }
        bool IsDisposed { get; }
        string Id { get; }

        ILogicalContainer LogicalContainer { get; set; }
        string Name { get; }
        string NativeTypeName { get; }
        string ObjectId { get; }
        ITarget ParentTarget { get; }
        string ProcessObjectId { get; }
        string RootProcessObjectId { get; }
        string RootWindowObjectId { get; }
        GenericEventsSupport GenericEventsSupport { get; }
        object SyncRoot { get; }
        string Text { get; set; }
        string Value { get; }
        long Duration { get; }
        string XrayGuid { get; set; }
        void InitializeGenericEvents();
        /// <summary>
        /// The handle is returned as nint, a native-sized integer, so its width follows the process
        /// bitness.
        /// </summary>
        nint GetHandle();

        event EventHandler Attached;
        event EventHandler Detached;
        event EventHandler Initialized;
        event EventHandler Reparented;
        event SuspendInterrogationHandler SuspendInterrogationEvent;
        event CheckCreatingControlsEventHandler CheckCreatingControlsEvent;
        event InterrogationDialogEventHandler InterrogationDialogEvent;
        void Attach(IControl control);
        void Detach();
        void ShowInterrogationDialog(string message, string caption);
        ISuspendResumer SuspendInterrogation(string title, bool allowInterrogation, bool allowSuspendDelay);
        void OnReparented();
        string[] GetContextMenuItems();
        /// <summary>
        /// Returns an offset, and through the out parameter the number of targets it was counted
        /// among.
        /// </summary>
        int GetRelativeOffset(out int targetCount, IControl control);
        void AddControlMetadata(Torrovio.RaltaRix.Models.Application.ControlModel controlModel);
    }
}
