/*
 * Central hub for raw desktop activity: window-hook, keyboard, mouse and process notifications,
 * plus a generic event-data channel. Every event is paired with an On... method of the same name
 * that takes the same argument type, giving one place where notifications are raised and another
 * where listeners attach. Window notifications share IWinHookEventArgs, while the move/size pair
 * uses the derived IWindowMoveEventArgs.
 */
using System.Windows.Forms;

namespace RaltaRix.Server.Events
{
    public interface IEventDataService
    {
        /// <summary>
        /// Generic event data channel, kept separate from the typed window, input and process
        /// events below.
        /// </summary>
        event EventDataOccurredHandler EventDataOccurred;
        void OnEventDataOccurred(object sender, EventDataArgs args);

        /// <summary>
        /// Window-hook events use WinHookEventHandler and carry IWinHookEventArgs with the handle,
        /// process, session and URL details.
        /// </summary>
        event WinHookEventHandler ContentsScrolled;
        event WinHookEventHandler ForegroundWindowChanged;
        /// <summary>
        /// Keyboard and mouse events reuse the Windows Forms KeyEventHandler and MouseEventHandler
        /// delegates and argument types.
        /// </summary>
        event KeyEventHandler KeyDown;
        event KeyEventHandler KeyUp;
        event MouseEventHandler MouseClick;
        event MouseEventHandler MouseWheel;
        /// <summary>
        /// ProcessEventHandler here resolves to RaltaRix.Server.Events.ProcessEventHandler, which
        /// takes IProcessEventArgs. It is not the RaltaRix.Services delegate of the same name,
        /// which takes ProcessEventArgs.
        /// </summary>
        event ProcessEventHandler ProcessCreated;
        event ProcessEventHandler ProcessDestroyed;
        event WinHookEventHandler ScrollEnded;
        event WinHookEventHandler ScrollStarted;
        event WinHookEventHandler TabChanged;
        event WinHookEventHandler TopLevelWindowClosed;
        event WinHookEventHandler TopLevelWindowOpened;
        event WinHookEventHandler WindowMinimizeEnded;
        event WinHookEventHandler WindowMinimizeStarted;
        /// <summary>
        /// Move/size events use WindowMoveEventHandler, whose arguments add Location and Size to
        /// the window-hook data.
        /// </summary>
        event WindowMoveEventHandler WindowMoveSizeEnded;
        event WindowMoveEventHandler WindowMoveSizeStarted;

        /// <summary>
        /// These methods mirror the events above one to one, each taking the argument type of its
        /// matching event.
        /// </summary>
        void OnContentsScrolled(object sender, IWinHookEventArgs args);
        void OnForegroundWindowChanged(object sender, IWinHookEventArgs args);
        void OnKeyDown(object sender, KeyEventArgs args);
        void OnKeyUp(object sender, KeyEventArgs args);
        void OnMouseClick(object sender, MouseEventArgs args);
        void OnMouseWheel(object sender, MouseEventArgs args);
        /// <summary>
        /// Process methods take IProcessEventArgs, which carries only a time stamp and a process
        /// id.
        /// </summary>
        void OnProcessCreated(object sender, IProcessEventArgs eventArgs);
        void OnProcessDestroyed(object sender, IProcessEventArgs eventArgs);
        void OnScrollEnded(object sender, IWinHookEventArgs args);
        void OnScrollStarted(object sender, IWinHookEventArgs args);
        void OnTabChanged(object sender, IWinHookEventArgs args);
        void OnTopLevelWindowClosed(object sender, IWinHookEventArgs args);
        void OnTopLevelWindowOpened(object sender, IWinHookEventArgs args);
        void OnWindowMinimizeEnded(object sender, IWinHookEventArgs args);
        void OnWindowMinimizeStarted(object sender, IWinHookEventArgs args);
        /// <summary>
        /// Move/size methods take IWindowMoveEventArgs, matching the argument type of
        /// WindowMoveEventHandler.
        /// </summary>
        void OnWindowMoveSizeEnded(object sender, IWindowMoveEventArgs args);
        void OnWindowMoveSizeStarted(object sender, IWindowMoveEventArgs args);
    }
}
