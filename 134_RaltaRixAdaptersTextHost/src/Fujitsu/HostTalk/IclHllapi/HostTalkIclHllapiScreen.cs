/*
 * Wraps each WinHLLAPI screen call so that it runs on this session's presentation space and uses
 * 1-based positions. Every public operation takes the manager's shared LockObject, switches the
 * active session with MakeActiveSession, then calls the base. As a result, no other HostTalk
 * session can change the active presentation space between the switch and the call. Screen size is
 * read from session data as big-endian 16-bit values.
 */
using System;
using System.Windows.Forms;
using RaltaRix.Adapters.Events;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Design;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Text.Host.Fujitsu.HostTalk.IclHllapi
{
    /// <summary>
    /// Screen specific to the HostTalk ICL HLLAPI session, which adds synchronization to the base functionality.
    /// </summary>
    public class HostTalkIclHllapiScreen : WinHllapiScreen
    {
        #region Protected
        /// <summary>
        /// Initializes a new instance of the <see cref="HostTalkIclHllapiScreen"/> class.
        /// </summary>
        /// <param name="session">The session.</param>
        public HostTalkIclHllapiScreen(WinHllapiSession session)
            : base(session)
        {

        }
        #endregion

        #region Overrides of WinHllapiScreen
        /// <summary>
        /// Gets the cursor position.
        /// </summary>
        public override int GetCursorPosition()
        {
            // Lock, switch, then call. The base value is one lower than the position returned, so
            // a base result of 0 comes back as 1.
            lock(HostTalkIclHllapiSessionManager.LockObject)
            {
                ((HostTalkIclHllapiSession)mSession).MakeActiveSession();
                return base.GetCursorPosition() + 1;
            }
        }

        /// <summary>
        /// Sets the cursor position.
        /// </summary>
        /// <param name="position">The position to set on the screen, as 1's based index of columns across, incremented by rows when wrapping.</param>
        public override void SetCursorPosition(int position)
        {
            lock (HostTalkIclHllapiSessionManager.LockObject)
            {
                ((HostTalkIclHllapiSession)mSession).MakeActiveSession();
                // Position 1 is passed to the base as 0, the reverse of GetCursorPosition.
                base.SetCursorPosition(position - 1);
            }
        }

        /// <summary>
        /// Copies the text to the screen.
        /// </summary>
        /// <param name="position">The position, as 1's based index of columns across, incremented by rows when wrapping.</param>
        /// <param name="text">The text.</param>
        public override void CopyTextToScreen(int position, string text)
        {
            lock (HostTalkIclHllapiSessionManager.LockObject)
            {
                ((HostTalkIclHllapiSession)mSession).MakeActiveSession();
                // Same shift as SetCursorPosition: the text is written at position - 1 in base
                // terms.
                base.CopyTextToScreen(position - 1, text);
            }
        }

        /// <summary>
        /// Gets the screen text.
        /// </summary>
        public override string GetScreenText()
        {
            lock (HostTalkIclHllapiSessionManager.LockObject)
            {
                ((HostTalkIclHllapiSession)mSession).MakeActiveSession();
                return base.GetScreenText();
            }
        }

        /// <summary>
        /// Gets the screen dimensions determined by the session.
        /// </summary>
        /// <param name="data">The session data.</param>
        /// <param name="rows">The rows.</param>
        /// <param name="columns">The columns.</param>
        protected override void GetScreenDefinitionFromSessionData(byte[] data, out int rows, out int columns)
        {
            // Rows come from bytes 11 and 12 of the session data and columns from bytes 13 and 14.
            rows = GetIntFromArray(data, 11);
            columns = GetIntFromArray(data, 13);
        }

        /// <summary>
        /// Gets an int depending on the endian-ness of the Intel platform.
        /// </summary>
        /// <param name="data">Byte array.</param>
        /// <param name="startingPosition">The starting position in the byte array.</param>
        private int GetIntFromArray(byte[] data, int startingPosition)
        {
            // The value is stored high byte first, so on little-endian machines the pair is
            // swapped before ToInt16; for example, bytes 0x00 0x50 read as 80. The swap happens in
            // the caller's array, so reading the same pair twice would swap it back.
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(data, startingPosition, 2);
            }
            return BitConverter.ToInt16(data, startingPosition);
        }
        #endregion
    }
}
