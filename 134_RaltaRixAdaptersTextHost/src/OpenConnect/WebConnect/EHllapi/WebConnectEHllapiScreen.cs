/*
 * Screen for WebConnect sessions that reports no text change and cursor position 0 while the
 * session is disconnected, without querying it. FindNextField locates the next field, or the next
 * unprotected one when fast field query is on, builds a WinHllapiField from its length and
 * attribute, and moves the caller's start position past it. Text sent to the screen has each @
 * doubled.
 */
using System;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Text.Host.OpenConnect.WebConnect.EHllapi
{
    /// <summary>
    /// Screen specifically for WebConnect sessions
    /// </summary>
    public class WebConnectEHllapiScreen : WinHllapiScreen
    {
        /// <param name="session">Native session</param>
        public WebConnectEHllapiScreen(WinHllapiSession session)
            : base(session)
        {
            
        }

        public override bool DidScreenTextChange()
        {
            if (!mSession.Connected)
                return false;
            return base.DidScreenTextChange();
        }

        public override int GetCursorPosition()
        { 
            if (!mSession.Connected)
                return (0);
            return base.GetCursorPosition();
        }

        /// <summary>
        /// Position 0 yields an empty field (0, 0). A position from 1 to the session length yields
        /// a WinHllapiField at position + 1, and startingPosition moves to the same value; any
        /// other position returns null. Example: a field found at 10 becomes a field at 11, and the
        /// next search starts from 11.
        /// </summary>
        public override NativeField FindNextField(ref int startingPosition)
        {
            NativeField field = null;
            int position = 0;
            int fieldLength = 0;
            string actionText = string.Empty;
            try
            {
                var findOptions = FindFieldOptions.Next;
                if (mSession.FastFieldQuery)
                    findOptions = FindFieldOptions.NextUnprotected;
                actionText = "Finding field position";
                position = FindFieldPosition(startingPosition, findOptions);

                if (position == 0)
                {
                    field = new NativeField(0, 0);
                }
                else if (position > 0 && position <= mSession.Length)
                {
                    actionText = "Finding field length";
                    fieldLength = FindFieldLength(position, FindFieldOptions.Current);
                    actionText = "Querying field attribute";
                    var attribute = QueryFieldAttribute(position);
                    actionText = "Creating WinHllapiField";
                    field = new WinHllapiField(position + 1, fieldLength, this, attribute);
                    startingPosition = position + 1;
                }
            }
            catch (Exception ex)
            {
                // actionText holds the step under way, so the trace names where the lookup failed;
                // the method then returns null instead of throwing.
                Diagnostic.TraceWarning(string.Format("Error {0} [Searched = {1}, Found = {2}, Length = {3}", actionText, startingPosition, position, fieldLength));
                Diagnostic.PublishException(ex, null);
            }

            return (field);
        }

        /// <summary>
        /// Doubling @ sends it as a literal character, since EHLLAPI keystroke strings use @ to
        /// start key codes.
        /// </summary>
        public override string TranslateText(string text)
        {
            return text.Replace("@", "@@");
        }
    }
}
