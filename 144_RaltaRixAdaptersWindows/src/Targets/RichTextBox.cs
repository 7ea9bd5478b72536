/*
 * Exposes a rich edit control in another process as a target whose Rtf and Text properties read
 * and write its content through broker messages. Both properties go through one getter and one
 * setter that differ only in the RtfOption sent as lParam, so formatted RTF and plain text share
 * one path. A read takes two round trips: first the length, then the text copied into a
 * SharedMemory block tied to the target process's Pid. A write copies the string into such a block
 * and sends one message.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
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
    ToolboxBitmap(typeof(System.Windows.Forms.RichTextBox)),
    Designer("RaltaRix.Adapters.Windows.Design.RichEditDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")
    ]
    public class RichTextBox : TextBoxBase, IRichTextBoxTarget
    {
        #region Properties
        /// <summary>
        /// Gets or sets the content as RTF markup. Assigning null clears the control, because
        /// SetRtf turns null into an empty string.
        /// </summary>
        public string Rtf
        {
            get
            {
                return GetRtf(RtfOption.RtfText);
            }
            set
            {
                SetRtf(value, RtfOption.RtfText);
            }
        }

        /// <summary>
        /// Overrides the base Text so that it uses the same RTF messages with the PlainText option
        /// instead of the base class path.
        /// </summary>
        public override string Text
        {
            get
            {
                return GetRtf(RtfOption.PlainText);
            }
            set
            {
                SetRtf(value, RtfOption.PlainText);
            }
        }
        #endregion

        #region Methods
        private string GetRtf(RtfOption rtfOption)
        {
            Diagnostic.TraceVerbose(
                TraceCategory.WINDOWS_MESSAGE,
                Adapter,
                null,
                string.Format(
                    "RichTextBox.GetRtf - SendMessage - {0}, msg: WM_OS_GET_RTF_LENGTH, wParam: 0, lParam: {1}",
                    WindowHelper.HwndToString(Handle), 
                    (int) rtfOption
                )
            );

            string retval = null;
            // The length reply sizes the buffer, so it is requested with the same option as the
            // text request that follows, since RTF and plain text lengths differ.
            int textLength = SendMessage((int) BrokersInterop.WM_OS_GET_RTF_LENGTH, (int) 0, (int) rtfOption);

            using (SharedMemory shared = new SharedMemory(textLength, ((IProcessIdProvider)Process).Pid))
            {
                Diagnostic.TraceVerbose(
                    TraceCategory.WINDOWS_MESSAGE,
                    Adapter,
                    null,
                    string.Format(
                        "RichTextBox.GetRtf - SendMessage - {0}, msg: WM_OS_GET_RTF_TEXT, wParam: {1:X8}, lParam: {2}",
                        WindowHelper.HwndToString(Handle), 
                        shared.Handle.ToInt32(), 
                        (int) rtfOption
                    )
                );

                // Any nonzero reply counts as failure, and the buffer is then never read.
                if (SendMessage((int) BrokersInterop.WM_OS_GET_RTF_TEXT, shared.Handle, (int) rtfOption) != 0)
                    throw new Exception("Unable to read RTF text from rich edit control.  Check diagnostic log for more information");
                // Reads textLength ANSI characters, so the result is exactly as long as the
                // earlier length reply.
                retval = shared.ReadStringAnsi(textLength);
            }

            return retval;
        }
        private void SetRtf(string value, RtfOption rtfOption)
        {
            if (value == null)
                value = "";

            // The false argument is in the position where StatusBar passes its Unicode flag, so
            // the written text stays ANSI, like the read in GetRtf.
            using (SharedMemory shared = new SharedMemory( value, false, ((IProcessIdProvider)Process).Pid))
            {
                Diagnostic.TraceVerbose(
                    TraceCategory.WINDOWS_MESSAGE,
                    Adapter,
                    null,
                    string.Format(
                        "RichTextBox.SetRtf - SendMessage - {0}, msg: WM_OS_SET_RTF, wParam: {1:X8}, lParam: {2}",
                        WindowHelper.HwndToString(Handle), 
                        shared.Handle.ToInt32(), 
                        (int) rtfOption
                    )
                );

                // The reply is ignored, so a rejected write raises no error.
                SendMessage((int) BrokersInterop.WM_OS_SET_RTF, shared.Handle, (int) rtfOption);
            }
        }
        #endregion
    }
}
