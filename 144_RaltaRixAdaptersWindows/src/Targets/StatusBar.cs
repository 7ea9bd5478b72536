/*
 * Wraps a status bar window in another process as a target that exposes per-panel text, the panel
 * count, simple mode and panel icons. Text maps to panel 0. All panel reads and writes go through
 * getText and setText, which check the index against PanelCount and choose Unicode or ANSI from
 * the window's creation character set. They pass the string through a SharedMemory block tied to
 * the target process's Pid. PanelTextChanged handlers are stored under a static key object.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Torrovio.Exceptions;
using Torrovio.Interop;
using static Torrovio.Interop.BrokersInterop;
using Torrovio.Memory;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.Targets
{
    [
    ToolboxBitmap(typeof(StatusStrip)),
    Designer("RaltaRix.Adapters.Windows.Design.StatusBarDesigner, RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")
    ]
    public class StatusBar : Control, IStatusBarTarget
    {
        #region Properties
        public override string Text
        {
            get
            {
                return this.getText(0);
            }
            set
            {
                this.setText(value, 0);
            }
        }

        public virtual int PanelCount
        {
            get
            {
                // The reply to SB_GETPARTS is used as the panel count. Every index check below
                // sends this message again.
                return SendMessage(ControlMessagesWin32.SB_GETPARTS,0,0);
            }
        }

        public virtual bool IsSimple
        {
            get
            {
                return SendMessage(ControlMessagesWin32.SB_ISSIMPLE,0,0) != 0;
            }
        }

        #endregion

        #region Methods
        public virtual string GetPanelText(int panelIndex)
        {
            return this.getText(panelIndex);
        }

        public virtual void SetPanelText(string text, int panelIndex)
        {
            this.setText(text, panelIndex);
        }

        public virtual Bitmap GetIcon(int panelIndex)
        {
            // A zero handle means the panel has no icon, so null is returned instead of a Bitmap.
            int hIcon = SendMessage(ControlMessagesWin32.SB_GETICON, panelIndex,0);
            if (hIcon != 0)
                return Bitmap.FromHicon((IntPtr)hIcon);
            return null;
        }

        #endregion

        #region Private methods
        private string getText(int index)
        {
            // Valid indexes run from 0 to PanelCount minus 1, so every call throws when there are
            // no panels.
            if (index < 0 || index >= this.PanelCount)
                throw new IndexOutOfRangeException();

            string text = null;

            bool unicode = this.CreationCharacterSet == WindowCharacterSet.Unicode;

            Diagnostic.TraceVerbose(
                TraceCategory.WINDOWS_MESSAGE,
                this.Adapter,
                null,
                string.Format(
                    "StatusBar.get_Text - SendMessage - {0}, msg: SB_GETTEXTLENGTH, wParam: 0, lParam: 0",
                    WindowHelper.HwndToString(this.Handle)
                )
            );

            int retval;
            // get the length of the text for the specified panel
            retval = (unicode) ?
                SendMessage(ControlMessagesWin32.SB_GETTEXTLENGTHW, index, 0) :
                SendMessage(ControlMessagesWin32.SB_GETTEXTLENGTH, index, 0);

            // Only the low word of the reply is taken as the length, and any higher bits are
            // dropped.
            int length = Conversion.LoWord(retval);
            // Adds one character for the terminator and doubles the total for Unicode. A
            // 5-character panel needs 6 bytes in ANSI and 12 in Unicode.
            int size = length + 1;
            if (unicode)
                size *= 2;

            // An empty panel skips the read entirely, so the method returns null rather than an
            // empty string.
            if (length > 0)
            {
                using (SharedMemory shared = new SharedMemory(size, ((IProcessIdProvider)this.Process).Pid))
                {
                    // get the text for the panel.
                    length = SendMessage(BrokersInterop.WM_OS_GETSTATUSBARTEXT, index, shared.Handle);
                    // The broker reply replaces the earlier length, and -1 signals failure.
                    if (length == -1)
                        throw new BaseApplicationException("TB_GETBUTTONTEXT message failed.");

                    if (unicode)
                        text = shared.ReadStringUnicode(length);
                    else
                        text = shared.ReadStringAnsi(length);
                }
            }

            return text;
        }

        private void setText(string text, int index)
        {
            if (index < 0 || index >= this.PanelCount)
                throw new IndexOutOfRangeException();

            bool unicode = this.CreationCharacterSet == WindowCharacterSet.Unicode;

            // Writes with the same Unicode flag that getText uses for reading, which is taken from
            // the window's creation character set.
            using (SharedMemory shared = new SharedMemory(text, unicode, ((IProcessIdProvider)this.Process).Pid))
            {
                // set the text for the panel.
                SendMessage(BrokersInterop.WM_OS_SETSTATUSBARTEXT, index, shared.Handle);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Key object under which PanelTextChanged handlers are stored and fired.
        /// </summary>
        protected static readonly object PanelTextChangedEvent = new object();
        public event PanelTextEventHandler PanelTextChanged
        {
            add
            {
                // Adding a handler also attaches the window, while removal only drops the handler.
                AttachWindowAndAddEventHandler(PanelTextChangedEvent, value);
            }
            remove
            {
                RemoveEventHandler(PanelTextChangedEvent, value);
            }
        }

        protected virtual void OnPanelTextChanged(Object sender, PanelTextEventArgs args)
        {
            // Passes only args to FireEvent, so the sender parameter is not used.
            FireEvent(PanelTextChangedEvent, args);
        }
        #endregion
    }
}
