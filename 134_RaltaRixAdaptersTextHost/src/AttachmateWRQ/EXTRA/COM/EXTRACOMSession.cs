/*
 * Drives an EXTRA terminal through late-bound COM calls, reaching its screen object by reflection
 * and turning key, text, cursor and field requests into calls on that object. InternalConnect must
 * run first, because it fetches the screen object and every screen method throws NativeException
 * while that object is null. Positions are linear and 1-based, counted row by row, and
 * PositionToPoint and GetCursorPosition convert between them and the 1-based row and column the
 * COM screen uses.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.Common;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.COM
{
    public class EXTRACOMSession : EXTRACOMBase
    {
        /// <summary>
        /// Resolved once from a fixed class ID and shared by all sessions, while the screen
        /// instance below belongs to each session.
        /// </summary>
        private static Type mExtraScreenType;
        private object mExtraScreenInstance;
        private EXTRACOMHostKeysConverter mKeysConverter;

        public EXTRACOMSession(TextScreenDefinition screenDefinition, bool supportsAsyncNotfication, HostSessionId shortName)
            : base(screenDefinition, supportsAsyncNotfication, shortName)
        {
            mKeysConverter = new EXTRACOMHostKeysConverter();
        }

        public override void InternalConnect()
        {
            // The base connect must come first, since the screen is read from the session object
            // that it sets up.
            base.InternalConnect();
            GetEXTRAScreen();
        }

        protected override NativeScreen CreateNativeScreen(NativeSession session)
        {
            return new EXTRACOMScreen(this);
        }

        public override void SendControlSequence(string controlSequence)
        {
            SendTextToCurrentPosition(controlSequence);
        }

        public override void SendKey(HostKeys key)
        {
            // Keys are converted to their string form and typed, so special keys take the same
            // SendKeys path as plain text.
            SendKeyString((string)mKeysConverter.ConvertTo(key, typeof(string)));
        }

        public override void SendKeyString(string key)
        {
            SendTextToCurrentPosition(key);
        }

        public override void SendWin32Key(Keys key)
        {
            SendKeyString((string)mKeysConverter.ConvertTo(key, typeof(string)));
        }

        internal void GetEXTRAScreen()
        {
            if (mExtraScreenType == null)
            {
                Guid extraScreenGuid = new Guid("{0A0F3721-9F5C-11CE-ADDE-0000C02F4A7A}");
                mExtraScreenType = Type.GetTypeFromCLSID(extraScreenGuid);
            }
            // Replaced on every call, so a later connect picks up the screen of the current
            // session object.
            mExtraScreenInstance = mExtraSessionType.InvokeMember("Screen", BindingFlags.GetProperty, null, mExtraSessionInstance, null);
        }

        internal void SendTextToCurrentPosition(string text)
        {
            if (mExtraScreenInstance != null)
            {
                mExtraScreenType.InvokeMember("SendKeys", BindingFlags.InvokeMethod, null, mExtraScreenInstance, new object[] { text });
            }
            else
            {
                throw new NativeException(0, NativeExceptionType.Unknown, "EXTRA Screen object not created");
            }
        }

        internal string GetScreenText()
        {
            if (mExtraScreenInstance != null)
            {
                // Calls WaitHostQuiet with 5000 before taking the snapshot.
                mExtraScreenType.InvokeMember("WaitHostQuiet", BindingFlags.InvokeMethod, null, mExtraScreenInstance, new object[] { 5000 });

                // Requests Rows * Columns characters starting at row 1, column 1, which is the
                // whole screen in one call.
                object screenDataObject = mExtraScreenType.InvokeMember("GetString", BindingFlags.InvokeMethod, null,
                    mExtraScreenInstance, new object[] { 1, 1, Rows * Columns, null });

                if ((screenDataObject != null) && (screenDataObject is string))
                {
                    string screenDataString = (screenDataObject as string);
                    // Line breaks are stripped so that the rows run together in one string.
                    screenDataString = screenDataString.Replace("\n", "");
                    screenDataString = screenDataString.Replace("\r", "");
                    return screenDataString;
                }
                else
                {
                    throw new NativeException(0, "GetScreenText returned a type other than string");
                }
            }
            else
            {
                throw new NativeException(0, NativeExceptionType.Unknown, "EXTRA Screen object not created");
            }
        }

        internal void SetCursorPosition(int position)
        {
            // The Point carries the row in X and the column in Y, and both are passed to MoveTo in
            // that order.
            Point p = PositionToPoint(position);
            if (mExtraScreenInstance != null)
            {
                mExtraScreenType.InvokeMember("MoveTo", BindingFlags.InvokeMethod, null, mExtraScreenInstance, new object[] { p.X, p.Y });
            }
            else
            {
                throw new NativeException(0, NativeExceptionType.Unknown, "EXTRA Screen object not created");
            }
        }

        internal void CopyTextToScreen(int position, string text)
        {
            // Moving the cursor first makes SendKeys type the text starting at the given position.
            SetCursorPosition(position);
            SendTextToCurrentPosition(text);
        }

        internal int GetCursorPosition()
        {
            int row = 0, col = 0;
            if (mExtraScreenInstance != null)
            {
                // The COM properties must come back boxed as short, or these casts throw
                // InvalidCastException.
                row = (short)mExtraScreenType.InvokeMember("Row", BindingFlags.GetProperty, null, mExtraScreenInstance, null);
                col = (short)mExtraScreenType.InvokeMember("Col", BindingFlags.GetProperty, null, mExtraScreenInstance, null);
            }
            else
            {
                throw new NativeException(0, NativeExceptionType.Unknown, "EXTRA Screen object not created");
            }
            // This is the inverse of PositionToPoint: with 80 columns, row 2, column 1 gives 1 *
            // 80 + 1 = 81.
            row = row - 1;
            return (row * Columns + col);
        }

        internal NativeField FindNextField(ref int startingPosition)
        {
            // A field is the run of consecutive positions that share the attribute found at
            // startingPosition.
            byte fieldAttribute = GetFieldAttribute(startingPosition);
            byte currentFieldAttribute = fieldAttribute;
            int tempPos = startingPosition;

            // The scan stops at the first differing attribute or at Rows * Columns. For example, a
            // start of 10 with positions 10 to 14 equal and 15 different gives a length of 5.
            while (fieldAttribute == currentFieldAttribute && (tempPos < (Rows * Columns)))
            {
                tempPos++;
                currentFieldAttribute = GetFieldAttribute(tempPos);
            }
            NativeField retVal = new EXTRACOMField(startingPosition, tempPos - startingPosition, Screen, fieldAttribute);
            // Moves the caller's position to tempPos (15 in the example), where the next call
            // begins.
            startingPosition = startingPosition + (tempPos - startingPosition);
            return retVal;
        }

        internal byte GetFieldAttribute(int position)
        {
            Point p = PositionToPoint(position);
            if (mExtraScreenInstance != null)
            {
                short fieldAttribute = (short)mExtraScreenType.InvokeMember("FieldAttribute", BindingFlags.InvokeMethod, null,
                    mExtraScreenInstance, new object[] { p.X, p.Y });
                // Convert.ToByte throws OverflowException for values outside 0 to 255.
                return Convert.ToByte(fieldAttribute);
            }
            else
            {
                throw new NativeException(0, NativeExceptionType.Unknown, "EXTRA Screen object not created");
            }
        }

        private Point PositionToPoint(int position)
        {
            int row = 1, col = 1;
            // With 80 columns, position 81 gives row 80 / 80 + 1 = 2 and column 81 - 80 = 1, while
            // position 80 gives row 1, column 80.
            row = (position - 1) / Columns + 1;
            col = (position - ((row - 1) * Columns));
            return new Point(row, col);
        }
    }
}
