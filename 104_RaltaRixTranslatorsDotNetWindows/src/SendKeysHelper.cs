/*
 * Simulates typing into a Windows Forms control. SendKeys walks a key string and treats '+', '^'
 * and '%' as held Shift, Ctrl and Alt. Brace groups become named keys through ParseCommand, and
 * every other character becomes a virtual key through ParseChar. For each key it sends WM_KEYDOWN,
 * an optional WM_CHAR and WM_KEYUP to the control's handle, with lParam built by CreateKeyLParam.
 * In step with those messages it keeps a 256-byte keyboard state array through SetKeyboardState,
 * so the thread sees the modifiers as down while a key is delivered; modifier state lasts for one
 * key only.
 */
using System;
using System.Text;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using InteropExternal = RaltaRix.Interop.External;

namespace RaltaRix.Translators.DotNet.WindowsForms
{
   /// <summary>
   /// Holds no fields; the only state it touches is the thread keyboard state, which SendKeys
   /// zeroes before typing, after each key and again at the end.
   /// </summary>
   public static class SendKeysHelper
   {
      private const int WM_KEYDOWN = 0x0100;
      private const int WM_KEYUP = 0x0101;
      private const int WM_CHAR = 0x0102;

      #region External DLL Methods
      /// <summary>
      /// Replaces the calling thread's whole keyboard state with the 256 bytes given, one per
      /// virtual-key code; a byte with the 0x80 bit set marks that key as down.
      /// </summary>
      [DllImport("user32.dll")]
      private static extern bool SetKeyboardState(Byte[] lpKeyState);
      #endregion

      #region Public methods
      /// <summary>
      /// Key syntax: '+', '^' and '%' hold Shift, Ctrl or Alt for the next key only, and '~' is
      /// Enter. Text in braces is a named key or a single literal character, e.g. "{TAB}" or "{%}";
      /// any other character must be in ParseChar's table. Null keys throw ArgumentNullException.
      /// The first character or group that maps to no key throws ApplicationException after
      /// modifiers are released, and keys before it have already been delivered. Each key blocks
      /// about 50 ms, plus 50 ms at the end.
      /// </summary>
      public static void SendKeys(Control control, string keys)
      {
         if (keys == null)
         {
            throw new ArgumentNullException("keys", "Keys cannot be null.");
         }

         // A string of only whitespace sends nothing and leaves keyboard state alone; otherwise
         // every character, spaces included, is processed.
         if (keys.Trim() != string.Empty)
         {
            // Select the control so that it has the focus
            control.Select();

            // Reset the KeyboardState to zero
            byte[] keyStates = new byte[256];
            // Starting from all keys up keeps leftover state from the user or an earlier call from
            // changing how the first key is interpreted.
            SetKeyboardState(keyStates);

            // Setup some vars to keep track of active SHIFT, ALT or CTRL keys
            bool shift = false;
            bool ctrl = false;
            bool alt = false;

            // Loop through each the keystroke string
            for (int i = 0; i < keys.Length; i++)
            {
               // Check the key
               switch (keys[i])
               {
                  // SHIFT
                  case '+':
                     // Send shift key and remember state
                     PostKeyDown(control, Keys.ShiftKey);
                     // Index 0x10 is the same virtual-key value as Keys.ShiftKey. The array is
                     // pushed to the thread at once so the next key's handlers already see Shift
                     // down; a repeated '+' just rewrites the same byte and sends another
                     // key-down.
                     keyStates[0x10] = 0x80;
                     SetKeyboardState(keyStates);
                     shift = true;
                     break;
                  // CTRL
                  case '^':
                     // Send ctrl key and remember state
                     PostKeyDown(control, Keys.ControlKey);
                     // Index 0x11 is the Ctrl virtual key. While ctrl is set no WM_CHAR is sent,
                     // so "^c" delivers only the key-down and key-up of C with Ctrl marked down.
                     keyStates[0x11] = 0x80;
                     SetKeyboardState(keyStates);
                     ctrl = true;
                     break;
                  // ALT
                  case '%':
                     // Send alt key and remember state
                     PostKeyDown(control, Keys.Menu);
                     // Index 0x12 is the Alt (Menu) virtual key; like Ctrl, an active Alt
                     // suppresses the WM_CHAR for the next key.
                     keyStates[0x12] = 0x80;
                     SetKeyboardState(keyStates);
                     alt = true;
                     break;
                  default:
                     // Parse the Command/Character
                     bool isCommand = false;
                     // isCommand receives the "needs Shift" output of ParseChar or ParseCommand,
                     // e.g. true for 'A' or "{(}". skip is set only for a line feed.
                     bool skip = false;
                     Keys key = Keys.None;
                     // typed is what WM_CHAR carries; it starts as the raw character and the brace
                     // path below overwrites it.
                     char typed = keys[i];

                     // Check for a command
                     if (keys[i] == '{')
                     {
                        StringBuilder commandBuilder = new StringBuilder();

                        // Collects everything up to the closing brace and leaves i on the '}', so
                        // the for loop's increment steps past it. Without a closing brace the rest
                        // of the string becomes the command and the loop ends. Braces do not nest:
                        // "{{}" yields the command "{".
                        i++;
                        while ((i < keys.Length) && keys[i] != '}')
                        {
                           commandBuilder.Append(keys[i]);
                           i++;
                        }

                        // Example: "{BS}" gives Keys.Back with isCommand false, while "{(}" gives
                        // Keys.D9 with isCommand true, so Shift is pressed around it. Text such as
                        // "{enter}" or "{LEFT 3}" matches nothing and leads to the exception
                        // below.
                        key = ParseCommand(commandBuilder.ToString(), out isCommand);
                        // Only a one-character group such as "{+}" has a printable character for
                        // WM_CHAR. Named keys get '\0', which suppresses WM_CHAR except for the
                        // four keys handled further down.
                        typed = commandBuilder.Length == 1 ? commandBuilder[0] : '\0';
                     }
                     // Else parse a charcter
                     else
                     {
                        // The current Shift is passed so a letter after '+' is uppercased first:
                        // "+a" looks up 'A' and gets Keys.A.
                        key = ParseChar(keys[i], out isCommand, out skip, shift);
                     }

                     // Keys.None means unknown or skipped input. No key messages are sent for it,
                     // but the modifiers below are still released.
                     if (key != Keys.None)
                     {
                        // If its a command and there is no active shift/alt/ctrl
                        // send shift before and after.  This allows simulation 
                        // of standard windows keystrokes, e.g. {FORWARD 8} will 
                        // select forward 8 characters in a text box
                        if (isCommand && (!ctrl && !alt && !shift))
                        {
                           // Worked case 'A': ParseChar returns Keys.A with the Shift flag and no
                           // modifier is active. Shift goes down here, then A down, WM_CHAR 'A', A
                           // up and Shift up. After a '+', shift is already true, so Shift is not
                           // pressed twice.
                           PostKeyDown(control, Keys.ShiftKey);
                           keyStates[0x10] = 0x80;
                           SetKeyboardState(keyStates);
                           shift = true;
                        }

                        // Post the key
                        PostKeyDown(control, key);

                        // Get the correct message to send it based on the character case
                        if (key == Keys.Enter || key == Keys.Back || key == Keys.Tab || key == Keys.Escape)
                           typed = (char)(int)key;
                        // Enter, Back, Tab and Escape have Keys values equal to their control
                        // characters (13, 8, 9, 27), so '~' or "{ENTER}" sends WM_CHAR 13. Under
                        // Shift only letters change case: "+1" sends key D1 with WM_CHAR '1'.
                        int result = 0;
                        if (shift)
                           result = char.ToUpper(typed);
                        else
                           result = typed;

                        // send the WM_CHAR message
                        if (!ctrl && !alt && typed != '\0')
                           InteropExternal.Windows.User.SendMessage(control.Handle, WM_CHAR, result, 0);

                        // Pause a bit
                        System.Threading.Thread.Sleep(50);

                        // And release
                        PostKeyUp(control, key);

                     }
                     // Every held modifier gets a key-up after each key, so a prefix covers one
                     // key only. "+ab" types 'A' then 'b', and "^+x" holds Ctrl and Shift for x
                     // alone.
                     if (shift)
                     {
                        PostKeyUp(control, Keys.ShiftKey);
                        shift = false;
                     }

                     if (ctrl)
                     {
                        PostKeyUp(control, Keys.ControlKey);
                        ctrl = false;
                     }

                     if (alt)
                     {
                        PostKeyUp(control, Keys.Menu);
                        alt = false;
                     }

                     // Reset Keyboard states
                     keyStates = new byte[256];
                     // A new zeroed array replaces the old one, so later modifier writes start
                     // from all keys up.
                     SetKeyboardState(keyStates);

                     // Ensure we recognized the keystroke
                     if ((skip == false) && (key == Keys.None))
                     {
                        // Thrown only after modifiers were released and the state cleared, so a
                        // bad string leaves no key marked down. A line feed does not throw because
                        // skip is set.
                        throw new System.ApplicationException("Unable to parse keystroke string.");
                     }
                     break;
               }
            }

            // Ensure the message goes through
            System.Threading.Thread.Sleep(50);

            // Clean up to ensure no shift/alt/ctrl is left "Down"
            keyStates = new byte[256];
            // Covers a modifier that is the string's last character, e.g. "abc+": its byte at 0x10
            // was set with no following key to clear it until here.
            SetKeyboardState(keyStates);
         }
      }
      #endregion

      #region Private methods
      /// <summary>
      /// Parses a character for special meaning and returns the equivalent virtual key code
      /// </summary>
      /// <param name="c">Character to parse</param>
      /// <param name="shift">Holds whether the shift key was pressed for the character.</param>
      /// <param name="skip">Holds whether we should just skip it</param>
      /// <returns>.NET Keys code</returns>
      private static Keys ParseChar(char c, out bool shift, out bool skip, bool shiftState)
      {
         // Every output starts as None or false, so a character outside the table returns
         // Keys.None with no flags.
         Keys key = Keys.None;
         shift = false;
         skip = false;

         // If a shift is active then convert the character to upper case
         // otherwise the keypres will not work
         if (shiftState)
            c = char.ToUpper(c);

         // Characters not listed, e.g. '%', '^', '+', '(', ')', '[', '{' and tab, return
         // Keys.None. In SendKeys '+', '^' and '%' never reach here, and the others need brace
         // form such as "{(}" or "{TAB}".
         switch (c)
         {
            // '~' stands for Enter, as '\r' does below; a literal tilde needs "{~}".
            case '~':
               key = Keys.Enter;
               break;
            case ' ':
               key = Keys.Space;
               break;

            // Numbers
            case '0':
               key = Keys.D0;
               break;
            case '1':
               key = Keys.D1;
               break;
            case '2':
               key = Keys.D2;
               break;
            case '3':
               key = Keys.D3;
               break;
            case '4':
               key = Keys.D4;
               break;
            case '5':
               key = Keys.D5;
               break;
            case '6':
               key = Keys.D6;
               break;
            case '7':
               key = Keys.D7;
               break;
            case '8':
               key = Keys.D8;
               break;
            case '9':
               key = Keys.D9;
               break;

            // OEM Keys
            case '`':
               // Each OEM key here appears again below with shift set for its shifted symbol, e.g.
               // ';' and ':' both map to OemSemicolon.
               key = Keys.Oemtilde;
               break;
            case '-':
               key = Keys.OemMinus;
               break;
            case '=':
               key = Keys.Oemplus;
               break;
            case '\\':
               key = Keys.OemPipe;
               break;
            case ';':
               key = Keys.OemSemicolon;
               break;
            case '\'':
               key = Keys.OemQuotes;
               break;
            case ',':
               key = Keys.Oemcomma;
               break;
            case '.':
               key = Keys.OemPeriod;
               break;
            case '/':
               key = Keys.OemQuestion;
               break;

            // Lower case Alpha
            case 'a':
               // Lower-case letters are reached only when shiftState is false, because an active
               // Shift uppercases the character first.
               key = Keys.A;
               break;
            case 'b':
               key = Keys.B;
               break;
            case 'c':
               key = Keys.C;
               break;
            case 'd':
               key = Keys.D;
               break;
            case 'e':
               key = Keys.E;
               break;
            case 'f':
               key = Keys.F;
               break;
            case 'g':
               key = Keys.G;
               break;
            case 'h':
               key = Keys.H;
               break;
            case 'i':
               key = Keys.I;
               break;
            case 'j':
               key = Keys.J;
               break;
            case 'k':
               key = Keys.K;
               break;
            case 'l':
               key = Keys.L;
               break;
            case 'm':
               key = Keys.M;
               break;
            case 'n':
               key = Keys.N;
               break;
            case 'o':
               key = Keys.O;
               break;
            case 'p':
               key = Keys.P;
               break;
            case 'q':
               key = Keys.Q;
               break;
            case 'r':
               key = Keys.R;
               break;
            case 's':
               key = Keys.S;
               break;
            case 't':
               key = Keys.T;
               break;
            case 'u':
               key = Keys.U;
               break;
            case 'v':
               key = Keys.V;
               break;
            case 'w':
               key = Keys.W;
               break;
            case 'x':
               key = Keys.X;
               break;
            case 'y':
               key = Keys.Y;
               break;
            case 'z':
               key = Keys.Z;
               break;

            // Shifted characters and upper case Alpha 
            case '!':
               // These set shift, so SendKeys presses Shift around the key when no modifier is
               // already down. For example, '!' becomes Shift+D1 with WM_CHAR '!'.
               key = Keys.D1;
               shift = true;
               break;
            case '@':
               key = Keys.D2;
               shift = true;
               break;
            case '#':
               key = Keys.D3;
               shift = true;
               break;
            case '$':
               key = Keys.D4;
               shift = true;
               break;

            case '&':
               key = Keys.D7;
               shift = true;
               break;
            case '*':
               key = Keys.D8;
               shift = true;
               break;
            case '_':
               key = Keys.OemMinus;
               shift = true;
               break;
            case '|':
               key = Keys.OemPipe;
               shift = true;
               break;
            case ':':
               key = Keys.OemSemicolon;
               shift = true;
               break;
            case '"':
               key = Keys.OemQuotes;
               shift = true;
               break;
            case '<':
               key = Keys.Oemcomma;
               shift = true;
               break;
            case '>':
               key = Keys.OemPeriod;
               shift = true;
               break;
            case '?':
               key = Keys.OemQuestion;
               shift = true;
               break;
            case 'A':
               key = Keys.A;
               shift = true;
               break;
            case 'B':
               key = Keys.B;
               shift = true;
               break;
            case 'C':
               key = Keys.C;
               shift = true;
               break;
            case 'D':
               key = Keys.D;
               shift = true;
               break;
            case 'E':
               key = Keys.E;
               shift = true;
               break;
            case 'F':
               key = Keys.F;
               shift = true;
               break;
            case 'G':
               key = Keys.G;
               shift = true;
               break;
            case 'H':
               key = Keys.H;
               shift = true;
               break;
            case 'I':
               key = Keys.I;
               shift = true;
               break;
            case 'J':
               key = Keys.J;
               shift = true;
               break;
            case 'K':
               key = Keys.K;
               shift = true;
               break;
            case 'L':
               key = Keys.L;
               shift = true;
               break;
            case 'M':
               key = Keys.M;
               shift = true;
               break;
            case 'N':
               key = Keys.N;
               shift = true;
               break;
            case 'O':
               key = Keys.O;
               shift = true;
               break;
            case 'P':
               key = Keys.P;
               shift = true;
               break;
            case 'Q':
               key = Keys.Q;
               shift = true;
               break;
            case 'R':
               key = Keys.R;
               shift = true;
               break;
            case 'S':
               key = Keys.S;
               shift = true;
               break;
            case 'T':
               key = Keys.T;
               shift = true;
               break;
            case 'U':
               key = Keys.U;
               shift = true;
               break;
            case 'V':
               key = Keys.V;
               shift = true;
               break;
            case 'W':
               key = Keys.W;
               shift = true;
               break;
            case 'X':
               key = Keys.X;
               shift = true;
               break;
            case 'Y':
               key = Keys.Y;
               shift = true;
               break;
            case 'Z':
               key = Keys.Z;
               shift = true;
               break;
            // '\r' alone is Enter and the '\n' of a "\r\n" pair is skipped, so a Windows line
            // break types one Enter.
            case '\r':
               key = Keys.Enter;
               break;
            case '\n':
               // Line feeds are skipped
               skip = true;
               break;
         }
         return key;
      }

      /// <summary>
      /// Parses a command string for special meaning and returns the equivalent virtual key code
      /// </summary>
      /// <param name="command">Command string to parse</param>
      /// <param name="shift">Holds whether the shift key is needed for the command.</param>
      /// <returns>.NET Keys code</returns>
      private static Keys ParseCommand(string command, out bool shift)
      {
         // Only an exact, case-sensitive match on the whole brace text returns a key; anything
         // else gives Keys.None.
         Keys key = Keys.None;
         shift = false;

         switch (command)
         {
            // Backspace
            case "BACKSPACE":
            case "BKSP":
            case "BS":
               key = Keys.Back;
               break;
            // Caps Lock
            case "CAPSLOCK":
               key = Keys.CapsLock;
               break;
            // Delete
            case "DE":
            case "DELETE":
               key = Keys.Delete;
               break;
            // Down Arrow     
            case "DOWN":
               key = Keys.Down;
               break;
            // End
            case "END":
               key = Keys.End;
               break;
            // Enter
            case "ENTER":
               key = Keys.Enter;
               break;
            // ENTER, TAB, ESC and the backspace names are the only named keys that also produce a
            // WM_CHAR in SendKeys.
            case "ESC":
               key = Keys.Escape;
               break;
            // Help
            case "HELP":
               key = Keys.Help;
               break;
            // Home 
            case "HOME":
               key = Keys.Home;
               break;
            // Insert
            case "INSERT":
            case "INS":
               key = Keys.Insert;
               break;
            // Left Arrow
            case "LEFT":
               key = Keys.Left;
               break;
            // Number Lock
            case "NUMLOCK":
               key = Keys.NumLock;
               break;
            // Page Down
            case "PGDN":
               key = Keys.PageDown;
               break;
            // Page Up
            case "PGUP":
               key = Keys.PageUp;
               break;
            // Print Screen
            case "PRTSC":
               key = Keys.PrintScreen;
               break;
            // Right Arrow
            case "RIGHT":
               key = Keys.Right;
               break;
            // ScrollLock
            case "SCROLLLOCK":
               key = Keys.Scroll;
               break;
            // Tab
            case "TAB":
               key = Keys.Tab;
               break;
            // Up Arrow
            case "UP":
               key = Keys.Up;
               break;
            // Function Keys
            case "F1":
               // Function keys produce no WM_CHAR, because typed stays '\0' for multi-character
               // names.
               key = Keys.F1;
               break;
            case "F2":
               key = Keys.F2;
               break;
            case "F3":
               key = Keys.F3;
               break;
            case "F4":
               key = Keys.F4;
               break;
            case "F5":
               key = Keys.F5;
               break;
            case "F6":
               key = Keys.F6;
               break;
            case "F7":
               key = Keys.F7;
               break;
            case "F8":
               key = Keys.F8;
               break;
            case "F9":
               key = Keys.F9;
               break;
            case "F10":
               key = Keys.F10;
               break;
            case "F11":
               key = Keys.F11;
               break;
            case "F12":
               key = Keys.F12;
               break;
            case "F13":
               key = Keys.F13;
               break;
            case "F14":
               key = Keys.F14;
               break;
            case "F15":
               key = Keys.F15;
               break;
            case "F16":
               key = Keys.F16;
               break;

            // Special Characters
            case "~":
               // Single-character groups let the syntax characters be typed literally. Those with
               // shift set are pressed with Shift, e.g. "{%}" sends Shift+D5 and WM_CHAR '%'.
               key = Keys.Oemtilde;
               shift = true;
               break;
            case "+":
               key = Keys.Oemplus;
               shift = true;
               break;
            case "%":
               key = Keys.D5;
               shift = true;
               break;
            case "^":
               key = Keys.D6;
               shift = true;
               break;
            case "(":
               key = Keys.D9;
               shift = true;
               break;
            case ")":
               key = Keys.D0;
               shift = true;
               break;
            case "[":
               // '[' and ']' need no Shift; '{' uses the same key with Shift.
               key = Keys.OemOpenBrackets;
               break;
            case "{":
               key = Keys.OemOpenBrackets;
               shift = true;
               break;
            case "]":
               key = Keys.OemCloseBrackets;
               break;
            case "}":
               key = Keys.OemCloseBrackets;
               shift = true;
               break;
         }
         return key;
      }

      /// <summary>
      /// Sends a key down message with the given virtual key to the control.
      /// </summary>
      /// <param name="control">Control to send key to.</param>
      /// <param name="key">Virtual key for the event</param>
      private static void PostKeyDown(Control control, Keys key)
      {
         // Key-down and key-up use the same lParam: repeat count 1, the key's scan code, all flag
         // bits 0. wParam is the Keys value as an int.
         int lParam = CreateKeyLParam(1, (int)key, false, false, false, false);
         InteropExternal.Windows.User.SendMessage(control.Handle, WM_KEYDOWN, (int)key, lParam);
      }


      /// <summary>
      /// Sends a key up message with the given virtual key to the control.
      /// </summary>
      /// <param name="control">Control to send key to.</param>
      /// <param name="key">Virtual key for the event</param>
      private static void PostKeyUp(Control control, Keys key)
      {
         int lParam = CreateKeyLParam(1, (int)key, false, false, false, false);
         InteropExternal.Windows.User.SendMessage(control.Handle, WM_KEYUP, (int)key, lParam);
      }

      /// <summary>
      /// Builds an LPARAM to send to the specified control.
      /// </summary>
      private static int CreateKeyLParam(int repeats, int key, bool extKey, bool context, bool keyState, bool transState)
      {
         // Lays out the 32-bit keystroke lParam from low to high. Bits 0-7 and 8-15 hold the
         // repeat count as two bytes, 16-23 the scan code, 24 the extended-key flag and 25-28 a
         // 4-bit field. Bits 29, 30 and 31 hold context, previous key state and transition. Each
         // section is created after the one before, so their order fixes the bit positions.
         BitVector32 bv = new BitVector32();
         BitVector32.Section section1 = BitVector32.CreateSection(0xFF);
         BitVector32.Section section2 = BitVector32.CreateSection(0xFF, section1);
         BitVector32.Section section3 = BitVector32.CreateSection(0xFF, section2);
         BitVector32.Section section4 = BitVector32.CreateSection(0x01, section3);
         BitVector32.Section section5 = BitVector32.CreateSection(0x0F, section4);
         BitVector32.Section section6 = BitVector32.CreateSection(0x01, section5);
         BitVector32.Section section7 = BitVector32.CreateSection(0x01, section6);
         BitVector32.Section section8 = BitVector32.CreateSection(0x01, section7);

         // The count goes in the low byte and the next byte is set to 0, so repeats must fit in 0
         // to 255.
         bv[section1] = repeats;
         bv[section2] = 0;
         // Map type 0 converts the virtual key to its scan code, which fills bits 16-23.
         bv[section3] = (int)InteropExternal.Windows.User.MapVirtualKey(key, 0);
         bv[section4] = (extKey ? 1 : 0);
         bv[section5] = 0;
         bv[section6] = (context ? 1 : 0);
         bv[section7] = (keyState ? 1 : 0);
         bv[section8] = (transState ? 1 : 0);

         // Worked case: repeats 1 and a scan code of 0x1E give 0x001E0001.
         return bv.Data;
      }


      /// <summary>
      /// Returns the topmost form of a control.
      /// </summary>
      public static Form GetTopParentForm(Control control)
      {
         // Walks Parent links up to the root control. The cast throws InvalidCastException when
         // that root is not a Form, e.g. a control not yet placed on a form.
         Control contr = control;
         while (contr.Parent != null)
            contr = contr.Parent;
         return (Form)contr;
      }
      #endregion
   }
}
