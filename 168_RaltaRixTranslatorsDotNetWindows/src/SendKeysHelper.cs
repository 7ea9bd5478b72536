namespace RaltaRix.Translators.DotNet.WindowsForms
{
    using System;
    using System.Collections.Specialized;
    using System.Text;
    using System.Threading;

    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    using RaltaRix.Interop.External.Windows;

    public static class SendKeysHelper
    {
        #region Imports

        [ System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SetKeyboardState") ]
        private static extern bool SetKeyboardState(byte[] lpKeyState);

        #endregion // Imports

        public static void SendKeys(Control control,
                                    string keys)
        {
            if (keys == null)
            {
                throw new ArgumentNullException("keys",
                                                "Keys cannot be null.");
            }

            if (keys.Trim() != string.Empty)
            {
                control.Select();

                byte[] keyState = new byte[256];
                SetKeyboardState(keyState);

                bool shiftState = false;
                bool ctlState = false;
                bool altState = false;

                for (int i = 0; i < keys.Length; i++)
                {
                    switch (keys[i])
                    {
                        case '+':
                            PostKeyDown(control,
                                        Keys.ShiftKey);
                            keyState[16] = 128;
                            SetKeyboardState(keyState);
                            shiftState = true;
                            break;
                        case '^':
                            PostKeyDown(control,
                                        Keys.ControlKey);
                            keyState[17] = 128;
                            SetKeyboardState(keyState);
                            ctlState = true;
                            break;
                        case '%':
                            PostKeyDown(control,
                                        Keys.Menu);
                            keyState[18] = 128;
                            SetKeyboardState(keyState);
                            altState = true;
                            break;
                        default:
                            bool extendedKey;
                            bool skip = false;

                            Keys key;
                            char typed = keys[i];
                            if (keys[i] == '{')
                            {
                                StringBuilder sb = new StringBuilder();
                                while (++i < keys.Length
                                    && keys[i] != '}')
                                {
                                    sb.Append(keys[i]);
                                }

                                key = ParseCommand(sb.ToString(),
                                                   out extendedKey);
                                typed = sb.Length == 1 ? sb[0] : '\0';
                            }
                            else
                            {
                                key = ParseChar(keys[i],
                                                out extendedKey,
                                                out skip,
                                                shiftState);
                            }

                            if (key != Keys.None)
                            {
                                if (extendedKey
                                    && !altState
                                    && !ctlState
                                    && !shiftState)
                                {

                                    PostKeyDown(control,
                                                Keys.ShiftKey);
                                    keyState[16] = 128;
                                    SetKeyboardState(keyState);
                                    shiftState = true;
                                }

                                PostKeyDown(control,
                                            key);

                                if (key == Keys.Enter || key == Keys.Back || key == Keys.Tab || key == Keys.Escape)
                                {
                                    typed = (char)(int)key;
                                }

                                int keyChar = 0;
                                if (shiftState)
                                {
                                    keyChar = char.ToUpper(typed);
                                }
                                else
                                {
                                    keyChar = typed;
                                }

                                if (!altState
                                    && !ctlState
                                    && typed != '\0')
                                {

                                    User.SendMessage(control.Handle,
                                                     0x102,
                                                     keyChar,
                                                     0);
                                }

                                Thread.Sleep(50);

                                PostKeyUp(control,
                                          key);
                            }

                            if (shiftState)
                            {
                                PostKeyUp(control,
                                          Keys.ShiftKey);
                                shiftState = false;
                            }

                            if (ctlState)
                            {
                                PostKeyUp(control,
                                          Keys.ControlKey);
                                ctlState = false;
                            }

                            if (altState)
                            {
                                PostKeyUp(control,
                                          Keys.Menu);
                                altState = false;
                            }

                            keyState = new byte[256];
                            SetKeyboardState(keyState);
                            if (!skip
                                && key == Keys.None)
                            {
                                throw new ApplicationException("Unable to parse keystroke string.");
                            }

                            break;
                    }
                }

                Thread.Sleep(50);
                keyState = new byte[256];
                SetKeyboardState(keyState);
            }
        }

        static Keys ParseChar(char c,
                              out bool shift,
                              out bool skip,
                              bool shiftState)
        {
            Keys retVal = Keys.None;
            shift = false;
            skip = false;
            if (shiftState)
            {
                c = char.ToUpper(c);
            }
            switch (c)
            {
                case '~': retVal = Keys.Return; break;
                case ' ': retVal = Keys.Space; break;
                case '0': retVal = Keys.D0; break;
                case '1': retVal = Keys.D1; break;
                case '2': retVal = Keys.D2; break;
                case '3': retVal = Keys.D3; break;
                case '4': retVal = Keys.D4; break;
                case '5': retVal = Keys.D5; break;
                case '6': retVal = Keys.D6; break;
                case '7': retVal = Keys.D7; break;
                case '8': retVal = Keys.D8; break;
                case '9': retVal = Keys.D9; break;
                case '`': retVal = Keys.Oemtilde; break;
                case '-': retVal = Keys.OemMinus; break;
                case '=': retVal = Keys.Oemplus; break;
                case '\\': retVal = Keys.OemPipe; break;
                case ';': retVal = Keys.OemSemicolon; break;
                case '\'': retVal = Keys.OemQuotes; break;
                case ',': retVal = Keys.Oemcomma; break;
                case '.': retVal = Keys.OemPeriod; break;
                case '/': retVal = Keys.OemQuestion; break;
                case 'a': retVal = Keys.A; break;
                case 'b': retVal = Keys.B; break;
                case 'c': retVal = Keys.C; break;
                case 'd': retVal = Keys.D; break;
                case 'e': retVal = Keys.E; break;
                case 'f': retVal = Keys.F; break;
                case 'g': retVal = Keys.G; break;
                case 'h': retVal = Keys.H; break;
                case 'i': retVal = Keys.I; break;
                case 'j': retVal = Keys.J; break;
                case 'k': retVal = Keys.K; break;
                case 'l': retVal = Keys.L; break;
                case 'm': retVal = Keys.M; break;
                case 'n': retVal = Keys.N; break;
                case 'o': retVal = Keys.O; break;
                case 'p': retVal = Keys.P; break;
                case 'q': retVal = Keys.Q; break;
                case 'r': retVal = Keys.R; break;
                case 's': retVal = Keys.S; break;
                case 't': retVal = Keys.T; break;
                case 'u': retVal = Keys.U; break;
                case 'v': retVal = Keys.V; break;
                case 'w': retVal = Keys.W; break;
                case 'x': retVal = Keys.X; break;
                case 'y': retVal = Keys.Y; break;
                case 'z': retVal = Keys.Z; break;

                case '!':
                    retVal = Keys.D1;
                    shift = true;
                    break;
                case '@':
                    retVal = Keys.D2;
                    shift = true;
                    break;
                case '#':
                    retVal = Keys.D3;
                    shift = true;
                    break;
                case '$':
                    retVal = Keys.D4;
                    shift = true;
                    break;
                case '&':
                    retVal = Keys.D7;
                    shift = true;
                    break;
                case '*':
                    retVal = Keys.D8;
                    shift = true;
                    break;
                case '_':
                    retVal = Keys.OemMinus;
                    shift = true;
                    break;
                case '|':
                    retVal = Keys.OemPipe;
                    shift = true;
                    break;
                case ':':
                    retVal = Keys.OemSemicolon;
                    shift = true;
                    break;
                case '"':
                    retVal = Keys.OemQuotes;
                    shift = true;
                    break;
                case '<':
                    retVal = Keys.Oemcomma;
                    shift = true;
                    break;
                case '>':
                    retVal = Keys.OemPeriod;
                    shift = true;
                    break;
                case '?':
                    retVal = Keys.OemQuestion;
                    shift = true;
                    break;
                case 'A':
                    retVal = Keys.A;
                    shift = true;
                    break;
                case 'B':
                    retVal = Keys.B;
                    shift = true;
                    break;
                case 'C':
                    retVal = Keys.C;
                    shift = true;
                    break;
                case 'D':
                    retVal = Keys.D;
                    shift = true;
                    break;
                case 'E':
                    retVal = Keys.E;
                    shift = true;
                    break;
                case 'F':
                    retVal = Keys.F;
                    shift = true;
                    break;
                case 'G':
                    retVal = Keys.G;
                    shift = true;
                    break;
                case 'H':
                    retVal = Keys.H;
                    shift = true;
                    break;
                case 'I':
                    retVal = Keys.I;
                    shift = true;
                    break;
                case 'J':
                    retVal = Keys.J;
                    shift = true;
                    break;
                case 'K':
                    retVal = Keys.K;
                    shift = true;
                    break;
                case 'L':
                    retVal = Keys.L;
                    shift = true;
                    break;
                case 'M':
                    retVal = Keys.M;
                    shift = true;
                    break;
                case 'N':
                    retVal = Keys.N;
                    shift = true;
                    break;
                case 'O':
                    retVal = Keys.O;
                    shift = true;
                    break;
                case 'P':
                    retVal = Keys.P;
                    shift = true;
                    break;
                case 'Q':
                    retVal = Keys.Q;
                    shift = true;
                    break;
                case 'R':
                    retVal = Keys.R;
                    shift = true;
                    break;
                case 'S':
                    retVal = Keys.S;
                    shift = true;
                    break;
                case 'T':
                    retVal = Keys.T;
                    shift = true;
                    break;
                case 'U':
                    retVal = Keys.U;
                    shift = true;
                    break;
                case 'V':
                    retVal = Keys.V;
                    shift = true;
                    break;
                case 'W':
                    retVal = Keys.W;
                    shift = true;
                    break;
                case 'X':
                    retVal = Keys.X;
                    shift = true;
                    break;
                case 'Y':
                    retVal = Keys.Y;
                    shift = true;
                    break;
                case 'Z':
                    retVal = Keys.Z;
                    shift = true;
                    break;

                case '\r':
                    retVal = Keys.Return;
                    break;
                case '\n':
                    skip = true;
                    break;
            }

            return retVal;
        }

        static Keys ParseCommand(string command,
                                 out bool shift)
        {
            Keys retVal = Keys.None;
            shift = false;
            switch (command)
            {
                case "BACKSPACE":
                case "BKSP":
                case "BS":
                    retVal = Keys.Back;
                    break;
                case "CAPSLOCK":
                    retVal = Keys.Capital;
                    break;
                case "DE":
                case "DELETE":
                    retVal = Keys.Delete;
                    break;
                case "DOWN":
                    retVal = Keys.Down;
                    break;
                case "END":
                    retVal = Keys.End;
                    break;
                case "ENTER":
                    retVal = Keys.Return;
                    break;
                case "ESC":
                    retVal = Keys.Escape;
                    break;
                case "HELP":
                    retVal = Keys.Help;
                    break;
                case "HOME":
                    retVal = Keys.Home;
                    break;
                case "INSERT":
                case "INS":
                    retVal = Keys.Insert;
                    break;
                case "LEFT":
                    retVal = Keys.Left;
                    break;
                case "NUMLOCK":
                    retVal = Keys.NumLock;
                    break;
                case "PGDN":
                    retVal = Keys.Next;
                    break;
                case "PGUP":
                    retVal = Keys.Prior;
                    break;
                case "PRTSC":
                    retVal = Keys.Snapshot;
                    break;
                case "RIGHT":
                    retVal = Keys.Right;
                    break;
                case "SCROLLLOCK":
                    retVal = Keys.Scroll;
                    break;
                case "TAB":
                    retVal = Keys.Tab;
                    break;
                case "UP":
                    retVal = Keys.Up;
                    break;
                case "F1":
                    retVal = Keys.F1;
                    break;
                case "F2":
                    retVal = Keys.F2;
                    break;
                case "F3":
                    retVal = Keys.F3;
                    break;
                case "F4":
                    retVal = Keys.F4;
                    break;
                case "F5":
                    retVal = Keys.F5;
                    break;
                case "F6":
                    retVal = Keys.F6;
                    break;
                case "F7":
                    retVal = Keys.F7;
                    break;
                case "F8":
                    retVal = Keys.F8;
                    break;
                case "F9":
                    retVal = Keys.F9;
                    break;
                case "F10":
                    retVal = Keys.F10;
                    break;
                case "F11":
                    retVal = Keys.F11;
                    break;
                case "F12":
                    retVal = Keys.F12;
                    break;
                case "F13":
                    retVal = Keys.F13;
                    break;
                case "F14":
                    retVal = Keys.F14;
                    break;
                case "F15":
                    retVal = Keys.F15;
                    break;
                case "F16":
                    retVal = Keys.F16;
                    break;

                case "~":
                    retVal = Keys.Oemtilde;
                    shift = true;
                    break;
                case "+":
                    retVal = Keys.Oemplus;
                    shift = true;
                    break;
                case "%":
                    retVal = Keys.D5;
                    shift = true;
                    break;
                case "^":
                    retVal = Keys.D6;
                    shift = true;
                    break;
                case "(":
                    retVal = Keys.D9;
                    shift = true;
                    break;
                case ")":
                    retVal = Keys.D0;
                    shift = true;
                    break;
                case "[":
                    retVal = Keys.OemOpenBrackets;
                    break;
                case "{":
                    retVal = Keys.OemOpenBrackets;
                    shift = true;
                    break;
                case "]":
                    retVal = Keys.OemCloseBrackets;
                    break;
                case "}":
                    retVal = Keys.OemCloseBrackets;
                    shift = true;
                    break;
            }

            return retVal;
        }

        static void PostKeyDown(Control control,
                                Keys key)
        {
            int l = CreateKeyLParam(1, (int)key, false, false, false, false);
            User.SendMessage(control.Handle, 0x100, (int)key, l);
        }

        static void PostKeyUp(Control control,
                              Keys key)
        {
            int lParam = CreateKeyLParam(1, // count
                                         (int)key, // virtual key
                                         false, // extended key?
                                         false, // context?
                                         false, // key state?
                                         false); // transition state?

            User.SendMessage(control.Handle, 0x101, (int)key, lParam);
        }

        #region Helpers
        private static int CreateKeyLParam(int repeats,
                                          int key,
                                          bool extKey,
                                          bool context,
                                          bool keyState,
                                          bool transState)
        {
            /*
             * Bit 	    Description
             * 0-15		The repeat count for the current message. The value is the number of times the keystroke is autorepeated as a result of the user holding down the key. If the keystroke is held long enough, multiple messages are sent. However, the repeat count is not cumulative.
             * 16-23	The scan code. The value depends on the OEM.
             * 24		Indicates whether the key is an extended key, such as the right-hand ALT and CTRL keys that appear on an enhanced 101- or 102-key keyboard. The value is 1 if it is an extended key; otherwise, it is 0.
             * 25-28	Reserved; do not use.
             * 29		The context code. The value is always 0 for a WM_KEYUP message.
             * 30		The previous key state. The value is always 1 for a WM_KEYUP message.
             * 31		The transition state. The value is always 1 for a WM_KEYUP message.
             */

            BitVector32 filter = new BitVector32(0);

            var count = BitVector32.CreateSection((short)255);
            var scan = BitVector32.CreateSection((short)255, count);
            var vKey = BitVector32.CreateSection((short)255, scan);
            var ext = BitVector32.CreateSection((short)1, vKey);
            var reserved = BitVector32.CreateSection((short)15, ext);
            var contextSection = BitVector32.CreateSection((short)1, reserved);
            var keyStateSection = BitVector32.CreateSection((short)1, contextSection);
            var transStateSection = BitVector32.CreateSection((short)1, keyStateSection);

            filter[count] = repeats;
            filter[scan] = 0;
            filter[vKey] = User.MapVirtualKey(key, 0);
            filter[ext] = extKey ? 1 : 0;
            filter[reserved] = 0;
            filter[contextSection] = context ? 1 : 0;
            filter[keyStateSection] = keyState ? 1 : 0;
            filter[transStateSection] = transState ? 1 : 0;

            return filter.Data;
        }

        public static Form GetTopParentForm(Control control)
        {
            Control retVal = control;
            while (retVal.Parent != null)
            {
                retVal = retVal.Parent;
            } // end while - traverse currently focused controls parents up to the main window

            return (Form)retVal; // return top form (should be of type Form)
        }
        #endregion // Helpers
    }
}
