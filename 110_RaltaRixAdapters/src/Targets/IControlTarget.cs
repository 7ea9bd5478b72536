/*
 * Full interaction surface for a control target: enabling, focus, showing and hiding, reading text
 * with a buffer size, every click style, key input and tooltips, together with the events these
 * produce. Each click style has void fire-and-forget forms and synchronous forms that return a
 * bool, and each form optionally takes x and y coordinates. The synchronous forms can also take a
 * timeout. Most actions pair a cancelable event raised before the action with an event raised
 * after it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Targets
{
    public interface IControlTarget : IBasicControlTarget
    {
        bool Enabled { get; set; }
        bool Focused { get; }
        void Activate();
        void Focus();
        void Hide();
        string GetText(int bufferSize);

        void PerformClick();
        void PerformClick(int x, int y);

        /// <summary>
        /// Overloads are told apart by how many ints they take: one int is a timeout, two are x and
        /// y, and three are x, y and a timeout.
        /// </summary>
        bool PerformSynchronousClick();
        bool PerformSynchronousClick(int x, int y);
        bool PerformSynchronousClick(int timeout);
        bool PerformSynchronousClick(int x, int y, int timeout);

        void PerformDoubleClick();
        void PerformDoubleClick(int x, int y);

        bool PerformSynchronousDoubleClick();
        bool PerformSynchronousDoubleClick(int x, int y);
        bool PerformSynchronousDoubleClick(int timeout);
        bool PerformSynchronousDoubleClick(int x, int y, int timeout);

        void PerformRightClick();
        void PerformRightClick(int x, int y);

        bool PerformSynchronousRightClick();
        bool PerformSynchronousRightClick(int x, int y);
        bool PerformSynchronousRightClick(int timeout);
        bool PerformSynchronousRightClick(int x, int y, int timeout);

        void SendKeys(string keys, bool focus);
        void PerformEnter();
        void Show();
        void ShowContextMenu();
        void ShowContextMenu(int x, int y);
        /// <summary>
        /// Styles the tooltip with its own colors, icon, anchor position and maximum width; hiding
        /// it and destroying it are separate calls.
        /// </summary>
        void ShowTooltip(
            string text
            , string title
            , ToolTipIcon icon
            , Color textColor
            , Color backgroundColor
            , ToolTipAnchorPosition anchorPosition
            , int maxWidth);
        void HideTooltip();
        void DestroyTooltip();

        event EventHandler Click;
        /// <summary>
        /// Clicking, DoubleClicking and RightClicking use CancelEventHandler, so their handlers
        /// receive CancelEventArgs with a Cancel flag.
        /// </summary>
        event CancelEventHandler Clicking;

        event EventHandler DoubleClick;
        event CancelEventHandler DoubleClicking;

        event EventHandler EnabledChanged;
        event EventHandler GotFocus;

        event KeyEventHandler KeyDown;
        event KeyPressEventHandler KeyPress;
        event KeyEventHandler KeyUp;
        event EventHandler LostFocus;
        event EventHandler TextChanged;
        event EventHandler UserModified;
        event EventHandler VisibleChanged;

        event EventHandler RightClick;
        event CancelEventHandler RightClicking;
            

        event EventHandler Hidden;
        event EventHandler Shown;
        event MouseEventHandler MouseDown;
        event MouseEventHandler MouseUp;
        /// <summary>
        /// Cut, Copy and Paste share the generic EventHandler with CutCopyPasteEventArgs.
        /// </summary>
        event EventHandler<CutCopyPasteEventArgs> Cut;
        event EventHandler<CutCopyPasteEventArgs> Copy;
        event EventHandler<CutCopyPasteEventArgs> Paste;
    }
}
