/*
 * Event contracts for inspected controls. A base control reports its name, adapter name, creation
 * state and create/destroy events. IRobotInspectorControl adds click, focus, key, text and
 * visibility events, including cancellable Clicking and DoubleClicking. Separate interfaces cover
 * check-state events and a component's control list.
 */
using System;
using System.Collections;
using System.ComponentModel;
using RaltaRix.DynamicMembers;

using VeracodeAttributes;

namespace RaltaRix.RobotInspector
{
    #region IRobotInspectorBaseControl

    public interface IRobotInspectorBaseControl
    {
        string Name
        { get; }
        string AdapterName
        { get; }
        bool IsCreated
        { get; }
        event EventHandler ControlCreated;
        event EventHandler ControlDestroyed;
    }

    #endregion

    #region IRobotInspectorCheckStateControl

    public interface IRobotInspectorCheckStateControl
    {
        event EventHandler CheckedChanged;
        event EventHandler CheckStateChanged;
    }

    #endregion

    #region IRobotInspectorComponent

    public interface IRobotInspectorComponent
    {
        /// <summary>
        /// IList is non-generic, so items come back as object and must be cast.
        /// </summary>
        IList Controls
        { get; }
    }

    #endregion

    #region IRobotInspectorControl

    public interface IRobotInspectorControl : IRobotInspectorBaseControl
    {
        event EventHandler Click;
        /// <summary>
        /// Clicking and DoubleClicking use CancelEventHandler, so a handler can set Cancel to true.
        /// What happens next is decided by the code that raises the event.
        /// </summary>
        event CancelEventHandler Clicking;
        event EventHandler DoubleClick;
        event CancelEventHandler DoubleClicking;
        event EventHandler GotFocus;
        /// <summary>
        /// The key events use Windows Forms handler types, so implementers must reference
        /// System.Windows.Forms.
        /// </summary>
        event System.Windows.Forms.KeyEventHandler KeyDown;
        event System.Windows.Forms.KeyPressEventHandler KeyPress;
        event System.Windows.Forms.KeyEventHandler KeyUp;
        event EventHandler LostFocus;
        event EventHandler TextChanged;
        event EventHandler VisibleChanged;
    }

    #endregion
}
