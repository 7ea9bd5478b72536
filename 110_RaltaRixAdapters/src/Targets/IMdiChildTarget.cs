using System;
using System.ComponentModel;

namespace RaltaRix.Adapters.Targets
{
    /// <summary>
    /// A child form of an MDI client. It has the window operations and events of a form
    /// (<see cref="IFormBaseTarget"/>) but neither its menu items nor its logical container.
    /// </summary>
    [NormalizedEventsName("MDI Child")]
    public interface IMdiChildTarget : IControlTarget
    {
        bool IsMinimized { get; }
        bool IsMaximized { get; }
        void Close();
        void Maximize();
        void Minimize();
        void Restore();
        void Move(int new_top, int new_left);
        void Resize(int new_width, int new_height);
        void MoveAndResize(int new_top, int new_left, int new_width, int new_height);
        IFormBaseTarget GetFormBelow();
        IFormBaseTarget GetFormAbove();
        IFormBaseTarget GetActiveForm(ICloneableControl prototype);

        event EventHandler Activated;
        event CancelEventHandler Closing;
        event EventHandler Deactivated;
        event EventHandler GotForeground;
        event EventHandler LostForeground;
        event FormLostFocusEventHandler FormLostFocus;
    }
}
