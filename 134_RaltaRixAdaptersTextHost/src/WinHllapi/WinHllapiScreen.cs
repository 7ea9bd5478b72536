/*
 * Reads and writes a host session's presentation space through the WinHllapiSession entry points:
 * screen text, cursor position, field searches, input waits and screen size. Every call packs a
 * function code, a data string or byte array, a length and a position into shorts passed by
 * reference. After the call the position variable holds the return code, which each method turns
 * into a value or a NativeException. A disconnected session only logs a warning and the native
 * call still runs. FindNextField chains the position, length and attribute queries, and
 * GetScreenText falls back to QuerySessionStatus to size its buffer after an overflow.
 */
using System;
using System.Text;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.WinHllapi;

namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
    /// <summary>
    /// Screen adapter whose methods all share the base class's mSession and cast it to
    /// WinHllapiSession before each native call.
    /// </summary>
    public class WinHllapiScreen : NativeScreen
    {
        /// <summary>
        /// Takes only a WinHllapiSession, which is what the casts of mSession in every method below
        /// depend on.
        /// </summary>
        public WinHllapiScreen(WinHllapiSession session)
            : base(session)
        {
        }

        /// <summary>
        /// Gets all the text that is displayed on the screen.
        /// </summary>
        public override string GetScreenText()
        {
            // Stays empty only if the copy throws something other than an overflow, because every
            // successful path assigns it.
            string screenText = string.Empty;
            // A disconnected session is only traced here; the copy is still attempted, and its
            // SESSIONID_ERROR code is what actually stops the method below.
            if (!mSession.Connected)
            {
                Diagnostic.TraceWarning(TraceCategory.TEXT, "GetScreenText: Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
            }
            // The copy function code comes from Constants rather than
            // WinHllapiDefinitions.Functions, unlike most other calls in this class.
            short func = Constants.Functions.COPYPS;
            // Starts with a fixed 4096-character buffer of nulls, which covers common screens such
            // as 24 x 80 = 1920 cells without querying the size first.
            StringBuilder buffer = new StringBuilder(new string('\0', 4096));
            // The buffer length goes in as the data length; 4096 fits in a short.
            short length = (short)buffer.Length;
            // Goes in as the starting presentation space position and comes back holding the
            // return code read by the switch below.
            short position = 0;
            try
            {
                // Returns the copied text, while func, length and position may be rewritten
                // through their references.
                screenText = ((WinHllapiSession)mSession).WinHLLAPI_S(ref func, buffer, ref length, ref position);
                if (mSession is WinHllapiSession)
                {
                    // Converts the raw host text with the session's foreign text conversion before
                    // any trimming, so the trim below counts converted characters.
                    screenText = (mSession as WinHllapiSession).ConvertToForeignText(screenText);
                }
            }
            catch (IndexOutOfRangeException)
            {
                try
                {
                    // An IndexOutOfRangeException is treated as a screen larger than the
                    // 4096-character buffer, so the real dimensions are fetched and the copy is
                    // retried once.
                    Diagnostic.TraceWarning(TraceCategory.TEXT, this.Session.Adapter, null, "GetScreenText: Buffer overflow - attempting to get new screen definition");
                    // Asks the host for the live row and column counts through QuerySessionStatus
                    // rather than trusting the dimensions stored on the session.
                    Utilities.TextScreenDefinition defined = GetScreenDefinition();
                    // set the length to be sure it's large enough for the current screen
                    length = (short)(defined.Rows * defined.Columns);
                    // For a 43 x 132 screen the length becomes 5676, and this buffer is filled
                    // with that many null characters.
                    StringBuilder screenSizedBuffer = new StringBuilder(new string('\0', length));
                    // Logs the dimensions held on mSession next to the newly queried ones; the
                    // session's own values are not updated here.
                    Diagnostic.TraceInfo(TraceCategory.TEXT, this.Session.Adapter, null, string.Format("GetScreenText: Previous screen dimensions: {0} x {1}.  New screen dimensions: {2} x {3}", mSession.Rows, mSession.Columns, defined.Rows, defined.Columns));
                    // The retry reuses func and position, so position again carries the return
                    // code into the switch below.
                    screenText = ((WinHllapiSession)mSession).WinHLLAPI_S(ref func, screenSizedBuffer, ref length, ref position);
                }
                catch (IndexOutOfRangeException)
                {
                    // A second overflow means even the queried size did not fit, so it surfaces as
                    // a general Exception that points at the screen definition's rows and columns.
                    throw new Exception("A buffer overflowed while attempting to retrieve the current Presentation Space.  Make sure the Host Adapter screen definition property has the correct number of rows and columns");
                }
            }
            // Position now holds the return code of whichever copy ran last, not a screen
            // position.
            switch (position)
            {
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SESSIONID_ERROR:
                    throw new NativeException(position, "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_POSN_ERROR:
                    throw new NativeException(position, "PS Position value specified is invalid.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SYSTEM_ERROR:
                    throw new NativeException(position, "The function failed due to a system error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_NO_ERROR:
                // Busy and keyboard-locked codes still return the text, since the copy itself
                // completed.
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_BUSY:
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_KEYBOARDLOCKED:
                    // trim the buffer to the length of the returned data
                    if (screenText.Length > mSession.Length)
                    {
                        // Cuts the result to the session length; with a Length of 1920 a
                        // 4096-character result keeps only its first 1920 characters.
                        screenText = screenText.Substring(0, mSession.Length);
                    }
                    return screenText;
                default:
                    // Any code not listed above is reported as unknown rather than returned as
                    // text.
                    throw new NativeException(position, "Unknown error.");
            }
        }

        public override void CopyTextToScreen(int position, string text)
        {
            if (!mSession.Connected)
            {
                // As in GetScreenText, a disconnected session is only logged and the write is
                // still attempted.
                Diagnostic.TraceWarning(TraceCategory.TEXT, "CopyTextToScreen: Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
            }
            if (mSession is WinHllapiSession)
            {
                // Converts to the host form first, so the length passed below is measured on the
                // converted string.
                text = (mSession as WinHllapiSession).ConvertFromForeignText(text);
            }

            short func = (short)WinHllapiDefinitions.Functions.WinHLLAPI_COPYSTRTOPS;
            // An empty string gives a length of zero, which the host reports as DATALENGTHERR.
            short length = (short)text.Length;
            // The target position is narrowed to a short and is overwritten by the return code
            // after the call.
            short pos = (short)position;
            ((WinHllapiSession)mSession).WinHLLAPI(ref func, text, ref length, ref pos);

            // Only NO_ERROR returns; truncated, protected or invalid data each throw with their
            // own message.
            switch (pos)
            {
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SESSIONID_ERROR:
                    throw new NativeException(pos, "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_DATALENGTHERR:
                    throw new NativeException(pos, "Data Length has a value of zero (invalid).");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_DATASTRINVALID:
                    throw new NativeException(pos, "The Host session presentation space is protected or inhibited, or Data String contains illegal data (such as a field attribute byte).");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_DATATRUNCATED_ERROR:
                    throw new NativeException(pos, "Data String was truncated during the copy (partial copy).");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_POSN_ERROR:
                    throw new NativeException(pos, "PS Position value specified is invalid.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SYSTEM_ERROR:
                    throw new NativeException(pos, "The function failed due to a system error.");
                // The default case sits before NO_ERROR, but case order does not change the
                // matching, so NO_ERROR still returns normally.
                default:
                    throw new NativeException(pos, "Unknown error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_NO_ERROR:
                    return;
            }
        }

        /// <summary>
        /// Gets the position of the cursor.
        /// </summary>
        public override int GetCursorPosition()
        {
            if (!mSession.Connected)
            {
                Diagnostic.TraceWarning(TraceCategory.TEXT, "GetCursorPosition: Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
            }
            // Screens whose type tag matches the UNIX host type skip the native query and always
            // report position 1.
            if (mSession.Adapter.ScreenDefinition.TypeTag.Equals(WinHllapiHostType.UNIX.ToString()))
            {
                Diagnostic.TraceInfo(TraceCategory.TEXT, "QUERYCURSORLOC not supported on UNIX type screens");
                return 1;
            }
            // Passed in as the length argument and filled by the host with the cursor location.
            short data = 0;
            short func = (short)WinHllapiDefinitions.Functions.WinHLLAPI_QUERYCURSORLOC;
            short pos = 0;
            ((WinHllapiSession)mSession).WinHLLAPI(ref func, "", ref data, ref pos);
            switch (pos)
            {
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SESSIONID_ERROR:
                    throw new NativeException(pos, "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SYSTEM_ERROR:
                    throw new NativeException(pos, "The function failed due to a system error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_NOT_SUPPORTED:
                    throw new NativeException(pos, "The function is not supported.");
                default:
                    throw new NativeException(pos, "Unknown error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_NO_ERROR:
                    // Returns the location written into data by the host call.
                    return data;
            }
        }

        /// <summary>
        /// Sets the position of the cursor.
        /// </summary>
        /// <param name="position"></param>
        public override void SetCursorPosition(int position)
        {
            if (!mSession.Connected)
            {
                // The move is attempted even when the session reports it is not connected.
                Diagnostic.TraceWarning(TraceCategory.TEXT, "SetCursorPosition: Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
            }
            // No data is sent, so the length argument is zero.
            short data = 0;
            short func = (short)WinHllapiDefinitions.Functions.WinHLLAPI_SETCURSORLOC;
            // Carries the target position in; the host rejects values below 1 or above the
            // presentation space size with POSN_ERROR.
            short pos = (short)position;
            ((WinHllapiSession)mSession).WinHLLAPI(ref func, "", ref data, ref pos);

            switch (pos)
            {
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SESSIONID_ERROR:
                    throw new NativeException(pos, "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
                // Unlike GetScreenText, a busy session is an error here and the cursor move is not
                // treated as done.
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_BUSY:
                    throw new NativeException(pos, "The host session is busy.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_POSN_ERROR:
                    throw new NativeException(pos, "PS Position is invalid (less than 1 or greater than the maximum Host session presentation space size).");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SYSTEM_ERROR:
                    throw new NativeException(pos, "The function failed due to a system error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_NOT_SUPPORTED:
                    throw new NativeException(pos, "The function is not supported.");
                default:
                    throw new NativeException(pos, "Unknown error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_NO_ERROR:
                    return;
            }
        }

        #region CustomWinHLLAPIMethods
        /// <summary>
        /// Returns the length of the field picked by options around position, as reported by the
        /// host.
        /// </summary>
        public virtual int FindFieldLength(int position, FindFieldOptions options)
        {
            if (!mSession.Connected)
            {
                Diagnostic.TraceWarning(TraceCategory.TEXT, "FindFieldLength: Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
            }
            // The function code comes from Constants, while the return codes are read from
            // WinHllapiDefinitions.
            short func = Constants.Functions.FINDFIELDLENGTH;
            string direction;
            // Maps each option to a two-character search code; single-letter codes are padded with
            // a space so the string always fills the two characters declared by count.
            switch (options)
            {
                case FindFieldOptions.Next:
                    direction = "N ";
                    break;
                case FindFieldOptions.NextProtected:
                    direction = "NP";
                    break;
                case FindFieldOptions.NextUnprotected:
                    direction = "NU";
                    break;
                case FindFieldOptions.Previous:
                    direction = "P ";
                    break;
                case FindFieldOptions.PreviousProtected:
                    direction = "PP";
                    break;
                case FindFieldOptions.PreviousUnprotected:
                    direction = "PU";
                    break;
                default:
                    // Current, and any option not listed above, fall back to the T code.
                    direction = "T ";
                    break;
            }
            short startPos = (short)position;
            // Goes in as the length of the two-character direction string and comes back holding
            // the field length.
            short count = 2; // always returns a short
            ((WinHllapiSession)mSession).WinHLLAPI(ref func, direction, ref count, ref startPos);
            // startPos has been overwritten by the return code, so the found position itself is
            // not used here.
            switch (startPos)
            {
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SESSIONID_ERROR:
                    throw new NativeException(startPos, "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_INVALID_PARAM:
                    throw new NativeException(startPos, "One or more parameters are invalid.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_POSN_ERROR:
                    throw new NativeException(startPos, "PS Position value specified is invalid.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SYSTEM_ERROR:
                    throw new NativeException(startPos, "The function failed due to a system error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_FIELD_NOT_FOUND:
                    // Field not found and zero length both throw here, unlike FindFieldPosition,
                    // which returns 0 for the same codes.
                    throw new NativeException(startPos, "The specified field was not found, or the Host session presentation space is unformatted.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_ZERO_FIELD_LENGTH:
                    throw new NativeException(startPos, "The field length is zero.");
                default:
                    throw new NativeException(startPos, "Unknown error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_NO_ERROR:
                    // On success count holds the length the host wrote back.
                    return count;
            }
        }

        /// <summary>
        /// Returns the position of the field chosen by options, searching from startPosition, or 0
        /// when no such field exists.
        /// </summary>
        public virtual int FindFieldPosition(int startPosition, FindFieldOptions options)
        {
            if (!mSession.Connected)
            {
                Diagnostic.TraceWarning(TraceCategory.TEXT, "FindFieldPosition: Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
            }
            // Builds its search code exactly as FindFieldLength does; only the function code
            // differs.
            short func = Constants.Functions.FINDFIELDPOSITION;
            string direction;
            switch (options)
            {
                case FindFieldOptions.Next:
                    direction = "N ";
                    break;
                case FindFieldOptions.NextProtected:
                    direction = "NP";
                    break;
                case FindFieldOptions.NextUnprotected:
                    direction = "NU";
                    break;
                case FindFieldOptions.Previous:
                    direction = "P ";
                    break;
                case FindFieldOptions.PreviousProtected:
                    direction = "PP";
                    break;
                case FindFieldOptions.PreviousUnprotected:
                    direction = "PU";
                    break;
                default:
                    direction = "T ";
                    break;
            }
            short startPos = (short)startPosition;
            // Sends the two-character direction length and receives the found field position in
            // the same variable.
            short count = 2; // always returns a short
            ((WinHllapiSession)mSession).WinHLLAPI(ref func, direction, ref count, ref startPos);
            switch (startPos)
            {
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SESSIONID_ERROR:
                    throw new NativeException(startPos, "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_INVALID_PARAM:
                    throw new NativeException(startPos, "One or more parameters are invalid.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_POSN_ERROR:
                    throw new NativeException(startPos, "PS Position value specified is invalid.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SYSTEM_ERROR:
                    throw new NativeException(startPos, "The function failed due to a system error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_FIELD_NOT_FOUND:
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_ZERO_FIELD_LENGTH:
                    // No field and a zero-length field both give 0 instead of throwing, and
                    // FindNextField reads that 0 as no more fields.
                    return 0;
                default:
                    throw new NativeException(startPos, "Unknown error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_NO_ERROR:
                    // The found position comes back in count while startPos carries the return
                    // code.
                    return count;
            }
        }

        /// <summary>
        /// Returns the attribute byte of the field that contains position.
        /// </summary>
        public virtual byte QueryFieldAttribute(int position)
        {
            if (!mSession.Connected)
            {
                Diagnostic.TraceWarning(TraceCategory.TEXT, "QueryFieldAttribute: Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
            }
            short func = (short)WinHllapiDefinitions.Functions.WinHLLAPI_QUERYFIELDATTR;
            // Nothing is sent for this query, so the data string is empty.
            string filler = "";
            // Receives the attribute value from the host through the length argument.
            short attribute = 0;
            short startPos = (short)position;

            ((WinHllapiSession)mSession).WinHLLAPI(ref func, filler, ref attribute, ref startPos);

            switch (startPos)
            {
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SESSIONID_ERROR:
                    throw new NativeException(startPos, "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_POSN_ERROR:
                    throw new NativeException(startPos, "PS Position value specified is invalid.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SYSTEM_ERROR:
                    throw new NativeException(startPos, "The function failed due to a system error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_FIELD_NOT_FOUND:
                    // An unformatted presentation space has no fields, so there is no attribute to
                    // return and the method throws.
                    throw new NativeException(startPos, "Field attribute not found due to unformatted Host session presentation space.");
                default:
                    throw new NativeException(startPos, "Unknown error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_NO_ERROR:
                    // Only the low byte of the returned short is kept as the attribute.
                    return (byte)attribute;
            }
        }
        #endregion

        public override NativeField FindNextField(ref int startingPosition)
        {
            // Stays null if a query throws or if the found position is outside 1 to
            // mSession.Length.
            NativeField field = null;
            try
            {
                // With FastFieldQuery set only unprotected fields are searched, so protected
                // fields are skipped entirely.
                FindFieldOptions fPos = mSession.FastFieldQuery ? FindFieldOptions.NextUnprotected : FindFieldOptions.Next;
                int pos = this.FindFieldPosition(startingPosition, fPos);
                // 0 comes from FindFieldPosition for field-not-found or zero-length results and
                // yields a placeholder field of position 0 and length 0.
                if (pos == 0)
                {
                    // error.. no field found
                    field = new NativeField(0, 0, null, null);
                }
                else if ((pos > 0) && (pos <= mSession.Length))
                {
                    // Uses Current, which maps to the T search code, to measure the field just
                    // found.
                    int length = this.FindFieldLength(pos, FindFieldOptions.Current);
                    byte attr = this.QueryFieldAttribute(pos);
                    // Moves the caller's position to the found field so the next call can continue
                    // searching from there.
                    startingPosition = pos;
                    // Builds the field from its position, length and attribute, keeping this
                    // screen as its owner.
                    field = new WinHllapiField(pos, length, this, attr);
                }
            }
            catch (Exception ex)
            {
                // Errors are published and swallowed, so callers see null instead of an exception.
                Diagnostic.PublishException(ex);
            }
            return field;
        }

        public override bool WaitForInputAllowed(bool throwExceptionIfBusy)
        {
            // Sessions without field support never wait and always report input as allowed.
            if (!mSession.SupportsFields)
            {
                return true;
            }

            bool ready = false;
            short data = 0;
            short func = (short)WinHllapiDefinitions.Functions.WinHLLAPI_WAIT;
            short pos = 0;

            ((WinHllapiSession)mSession).WinHLLAPI(ref func, "", ref data, ref pos);
            // The return code is cast to the enum so the cases below can name the codes directly.
            WinHllapiDefinitions.ReturnCodes ec = (WinHllapiDefinitions.ReturnCodes)pos;

            switch (ec)
            {
                case WinHllapiDefinitions.ReturnCodes.WinHLLAPI_NO_ERROR:
                    ready = true;
                    break;
                // Timeout, keyboard locked and busy throw only when the caller asks; otherwise the
                // method returns false.
                case WinHllapiDefinitions.ReturnCodes.WinHLLAPI_TIMEOUT:
                    if (throwExceptionIfBusy)
                    {
                        throw new NativeException(pos, "Wait function timed out while still in XCLOCK or XSYSTEM for 3270 terminals, or Input Inhibited for 5250 terminals.");
                    }
                    break;
                case WinHllapiDefinitions.ReturnCodes.WinHLLAPI_KEYBOARDLOCKED:
                    if (throwExceptionIfBusy)
                    {
                        throw new NativeException(pos, "The keyboard is locked.");
                    }
                    break;
                case WinHllapiDefinitions.ReturnCodes.WinHLLAPI_BUSY:
                    if (throwExceptionIfBusy)
                    {
                        throw new NativeException(pos, "The presentation space is busy.");
                    }
                    break;
                case WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SYSTEM_ERROR:
                    // A system error always throws, whatever throwExceptionIfBusy says.
                    throw new NativeException(pos, "The function failed due to a system error.");
                default:
                    throw new NativeException(pos, "Unknown error.");
            }
            return ready;
        }

        #region Session Status
        /// <summary>
        /// Asks the host for session status and reports the screen size, returning false when the
        /// reply cannot be read.
        /// </summary>
        protected virtual bool QuerySessionStatus(out int rows, out int columns)
        {
            bool ret = false;
            rows = 0;
            columns = 0;
            short func = (short)WinHllapiDefinitions.Functions.WinHLLAPI_QUERYSESSIONSTATUS;
            byte[] dataArr;
            // The session's data parser builds the request bytes and returns their size, which is
            // passed on as the data length.
            short sizeOfData = ((WinHllapiSession)mSession).HllapiDataParser.BuildArgsQuerySessionStatus(out dataArr);
            short returnPos = 0;
            ((WinHllapiSession)mSession).WinHLLAPI(ref func, ref dataArr, ref sizeOfData, ref returnPos);
            switch (returnPos)
            {
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SESSIONID_ERROR:
                    throw new NativeException(returnPos, "Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_INVALID_PARAM:
                    throw new NativeException(returnPos, "One or more parameters are invalid.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_SYSTEM_ERROR:
                    throw new NativeException(returnPos, "The function failed due to a system error.");
                default:
                    throw new NativeException(returnPos, "Unknown error.");
                case (int)WinHllapiDefinitions.ReturnCodes.WinHLLAPI_NO_ERROR:
                    try
                    {
                        // Parsing failures are traced instead of thrown, so ret stays false and
                        // the caller falls back to default dimensions.
                        GetScreenDefinitionFromSessionData(dataArr, out rows, out columns);
                        ret = true;
                    }
                    catch
                    {
                        Diagnostic.TraceError(TraceCategory.TEXT, this.Session.Adapter, null, "QuerySessionStatus: Unable to convert the result byte array to row and column");
                    }
                    return ret;
            }
        }

        // returns the rows and columns
        protected virtual void GetScreenDefinitionFromSessionData(byte[] data, out int rows, out int columns)
        {
            // Reads two-byte integers at byte offsets 11 and 13 in the machine's byte order; a
            // reply shorter than 15 bytes throws, which QuerySessionStatus catches.
            rows = BitConverter.ToInt16(data, 11);
            columns = BitConverter.ToInt16(data, 13);
        }

        /// <summary>
        /// Returns the host-reported screen size, or a default TextScreenDefinition when the status
        /// reply cannot be parsed.
        /// </summary>
        private Utilities.TextScreenDefinition GetScreenDefinition()
        {
            Utilities.TextScreenDefinition screenSize = new Utilities.TextScreenDefinition();
            if (!mSession.Connected)
            {
                Diagnostic.TraceWarning(TraceCategory.TEXT, "GetScreenDefinition: Your Windows HLLAPI application is not currently connected, or an invalid session ID was used.");
            }
            int rows, cols;
            // Error return codes from QuerySessionStatus throw NativeException and pass straight
            // through this method.
            if (QuerySessionStatus(out rows, out cols))
            {
                screenSize.Rows = rows;
                screenSize.Columns = cols;
            }
            return screenSize;
        }

        #endregion
    }
}
