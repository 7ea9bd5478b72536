/*
 * Converts between keystrokes and the strings sent to a text host, in both directions. Windows
 * Forms Keys values, HostKeys values and chars become host strings. Special keys become a two-char
 * sequence of U+00FF followed by a CTT code, while Enter, Tab, Escape, Backspace and printable
 * chars are sent as themselves. The constructor fills three Hashtables once. ConvertTo reads all
 * three, and ConvertFrom reads only the two-way HostKeys table to turn 0xFF sequences back into
 * HostKeys. After construction the tables are only read, never changed.
 */
using RaltaRix.Adapters.Text.Utilities;
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Text.Host.Milavia.Ctt.THllapi
{
    public class CttTHllapiHostKeysConverter : TypeConverter
    {
        #region Milavia CTT key codes

        /// <summary>
        /// Each value is the second char of a host sequence built by FormatKeyString. Every value
        /// lies between 1 and 216, so the cast to char keeps it as one char with the same code. The
        /// tables below use only the arrow, Home, End, Page, Insert, Delete, F1–F16, Shift+Tab and
        /// Print Screen entries.
        /// </summary>
        private enum CttKeyCodes
        {
            KEY_ALT_ESC = 1,
            KEY_ALT_BACKSPACE = 14,
            KEY_SHIFT_TAB = 15,
            KEY_ALT_Q = 16,
            KEY_ALT_W = 17,
            KEY_ALT_E = 18,
            KEY_ALT_R = 19,
            KEY_ALT_T = 20,
            KEY_ALT_Y = 21,
            KEY_ALT_U = 22,
            KEY_ALT_I = 23,
            KEY_ALT_O = 24,
            KEY_ALT_P = 25,
            KEY_ALT_OPEN_BRACKET = 26,
            KEY_ALT_CLOSE_BRACKET = 27,
            KEY_ALT_ENTER = 28,
            KEY_ALT_A = 30,
            KEY_ALT_S = 31,
            KEY_ALT_D = 32,
            KEY_ALT_F = 33,
            KEY_ALT_G = 34,
            KEY_ALT_H = 35,
            KEY_ALT_J = 36,
            KEY_ALT_K = 37,
            KEY_ALT_L = 38,
            KEY_ALT_SEMICOLON = 39,
            KEY_ALT_QUOTE = 40,
            KEY_ALT_BACK_QUOTE = 41,
            KEY_ALT_BACK_SLASH = 42,
            KEY_ALT_Z = 44,
            KEY_ALT_X = 45,
            KEY_ALT_C = 46,
            KEY_ALT_V = 47,
            KEY_ALT_B = 48,
            KEY_ALT_N = 49,
            KEY_ALT_M = 50,
            KEY_ALT_COMMA = 51,
            KEY_ALT_PERIOD = 52,
            KEY_ALT_SLASH = 53,
            KEY_ALT_STAR = 55,
            KEY_F1 = 59,
            KEY_F2 = 60,
            KEY_F3 = 61,
            KEY_F4 = 62,
            KEY_F5 = 63,
            KEY_F6 = 64,
            KEY_F7 = 65,
            KEY_F8 = 66,
            KEY_F9 = 67,
            KEY_F10 = 68,
            KEY_HOME = 71,
            KEY_UP_ARROW = 72,
            KEY_PG_UP = 73,
            KEY_ALT_MINUS_GREY = 74,
            KEY_LEFT_ARROW = 75,
            KEY_5_KEYPAD = 76,
            KEY_RIGHT_ARROW = 77,
            KEY_ALT_PLUS = 78,
            KEY_END = 79,
            KEY_DOWN_ARROW = 80,
            KEY_PG_DN = 81,
            KEY_INS = 82,
            KEY_DEL = 83,
            KEY_SHIFT_F1 = 84,
            KEY_SHIFT_F2 = 85,
            KEY_SHIFT_F3 = 86,
            KEY_SHIFT_F4 = 87,
            KEY_SHIFT_F5 = 88,
            KEY_SHIFT_F6 = 89,
            KEY_SHIFT_F7 = 90,
            KEY_SHIFT_F8 = 91,
            KEY_SHIFT_F9 = 92,
            KEY_SHIFT_F10 = 93,
            KEY_CTRL_F1 = 94,
            KEY_CTRL_F2 = 95,
            KEY_CTRL_F3 = 96,
            KEY_CTRL_F4 = 97,
            KEY_CTRL_F5 = 98,
            KEY_CTRL_F6 = 99,
            KEY_CTRL_F7 = 100,
            KEY_CTRL_F8 = 101,
            KEY_CTRL_F9 = 102,
            KEY_CTRL_F10 = 103,
            KEY_ALT_F1 = 104,
            KEY_ALT_F2 = 105,
            KEY_ALT_F3 = 106,
            KEY_ALT_F4 = 107,
            KEY_ALT_F5 = 108,
            KEY_ALT_F6 = 109,
            KEY_ALT_F7 = 110,
            KEY_ALT_F8 = 111,
            KEY_ALT_F9 = 112,
            KEY_ALT_F10 = 113,
            KEY_CTRL_PRT_SC = 114,
            KEY_CTRL_LEFT_ARROW = 115,
            KEY_CTRL_RIGHT_ARROW = 116,
            KEY_CTRL_END = 117,
            KEY_CTRL_PG_DN = 118,
            KEY_CTRL_HOME = 119,
            KEY_ALT_1 = 120,
            KEY_ALT_2 = 121,
            KEY_ALT_3 = 122,
            KEY_ALT_4 = 123,
            KEY_ALT_5 = 124,
            KEY_ALT_6 = 125,
            KEY_ALT_7 = 126,
            KEY_ALT_8 = 127,
            KEY_ALT_9 = 128,
            KEY_ALT_0 = 129,
            KEY_ALT_MINUS = 130,
            KEY_ALT_EQUAL = 131,
            KEY_CTRL_PG_UP = 132,
            KEY_F11 = 133,
            KEY_F12 = 134,
            KEY_SHIFT_F11 = 135,
            KEY_SHIFT_F12 = 136,
            KEY_CTRL_F11 = 137,
            KEY_CTRL_F12 = 138,
            KEY_ALT_F11 = 139,
            KEY_ALT_F12 = 140,
            KEY_CTRL_UP_ARROW = 141,
            KEY_CTRL_MINUS = 142,
            KEY_CTRL_5_KEYPAD = 143,
            KEY_CTRL_PLUS = 144,
            KEY_CTRL_DOWN_ARROW = 145,
            KEY_CTRL_INS = 146,
            KEY_CTRL_DEL = 147,
            KEY_CTRL_TAB = 148,
            KEY_CTRL_SLASH = 149,
            KEY_CTRL_STAR = 150,
            KEY_ALT_HOME = 151,
            KEY_ALT_UP_ARROW = 152,
            KEY_ALT_PG_UP = 153,
            KEY_ALT_LEFT_ARROW = 155,
            KEY_ALT_RIGHT_ARROW = 157,
            KEY_ALT_END = 159,
            KEY_ALT_DOWN_ARROW = 160,
            KEY_ALT_PG_DN = 161,
            KEY_ALT_INS = 162,
            KEY_ALT_DEL = 163,
            KEY_ALT_SLASH_KEYPAD = 164,
            KEY_ALT_TAB = 165,
            KEY_ALT_ENTER_KEYPAD = 166,
            KEY_ALT_SHIFT_1 = 167,
            KEY_ALT_SHIFT_2 = 168,
            KEY_ALT_2_KEYPAD = 169,
            KEY_ALT_8_KEYPAD = 170,
            KEY_ALT_SHIFT_F1 = 171,
            KEY_ALT_SHIFT_F2 = 172,
            KEY_ALT_SHIFT_F3 = 173,
            KEY_ALT_SHIFT_F4 = 174,
            KEY_ALT_SHIFT_F5 = 175,
            KEY_ALT_SHIFT_F6 = 176,
            KEY_CTRL_ENTER = 177,
            KEY_SHIFT_ENTER = 178,
            KEY_CTRL_SCROLL_LOCK = 179,
            KEY_ALT_SCROLL_LOCK = 180,
            KEY_F13 = 181,
            KEY_F14 = 182,
            KEY_F15 = 183,
            KEY_F16 = 184,
            KEY_SHIFT_F13 = 185,
            KEY_SHIFT_F14 = 186,
            KEY_SHIFT_F15 = 187,
            KEY_SHIFT_F16 = 188,
            KEY_PRINT_SCRN = 189,
            KEY_SHIFT_CTRL_END = 200,
            KEY_ENTER_KEYPAD = 201,
            KEY_PAUSE = 202,
            KEY_COPY = 215,
            KEY_PASTE = 216
        }

        #endregion Milavia CTT key codes

        /// <summary>
        /// ASCII control codes that are sent to the host as a bare char with no 0xFF prefix.
        /// Passing an Int32 selects the Int32 overload of AddKeyPair, while CttKeyCodes arguments
        /// select the enum overload.
        /// </summary>
        public const Int32 Backspace = 8;
        public const Int32 Enter = 13;
        public const Int32 Tab = 9;
        public const Int32 Escape = 27;
        public const Int32 LineFeed = 10;

        /// <summary>
        /// Maps a Windows Forms key to its host string and is read only by ConvertTo. Most keys are
        /// boxed Keys values, but one is a boxed int, so ConvertTo looks up both forms.
        /// </summary>
        private Hashtable mKeyFormDictionary;
        /// <summary>
        /// Maps a char code, stored as a boxed int, to its host string. ConvertTo checks it before
        /// the printable-range test, and it holds only Backspace.
        /// </summary>
        private Hashtable mKeyCharDictionary;
        /// <summary>
        /// Two-way table: each HostKeys maps to its host string, and that string maps back to the
        /// HostKeys. One Hashtable can hold both directions because the key types differ, so a
        /// HostKeys key never equals a string key.
        /// </summary>
        private Hashtable mWinHllapiKeyDictionary;

        /// <summary>
        /// Hashtable.Add throws ArgumentException on a duplicate key. Registering the same Keys or
        /// HostKeys twice, or two HostKeys with the same code, therefore fails here, when the
        /// converter is created.
        /// </summary>
        public CttTHllapiHostKeysConverter()
        {
            // Initialize the Hashtables.
            mKeyFormDictionary = new Hashtable();
            mKeyCharDictionary = new Hashtable();
            mWinHllapiKeyDictionary = new Hashtable();

            // The key is an int rather than a char because ConvertTo looks up (int)keyChar, and a
            // boxed char would not equal a boxed int.
            mKeyCharDictionary.Add((Int32)'\b', "\b");

            // Cursor keys become 0xFF pairs. For example, Keys.Down gives U+00FF followed by char
            // 80.
            mKeyFormDictionary.Add(Keys.Down, FormatKeyString(CttKeyCodes.KEY_DOWN_ARROW));
            mKeyFormDictionary.Add(Keys.Left, FormatKeyString(CttKeyCodes.KEY_LEFT_ARROW));
            mKeyFormDictionary.Add(Keys.Right, FormatKeyString(CttKeyCodes.KEY_RIGHT_ARROW));
            mKeyFormDictionary.Add(Keys.Up, FormatKeyString(CttKeyCodes.KEY_UP_ARROW));

            mKeyFormDictionary.Add(Keys.Delete, FormatKeyString(CttKeyCodes.KEY_DEL));
            mKeyFormDictionary.Add(Keys.End, FormatKeyString(CttKeyCodes.KEY_END));

            // Enter, Tab, Escape and Backspace are sent as their single control char, not as 0xFF
            // pairs.
            mKeyFormDictionary.Add(Keys.Enter, new string('\r', 1));

            mKeyFormDictionary.Add(Keys.Home, FormatKeyString(CttKeyCodes.KEY_HOME));
            mKeyFormDictionary.Add(Keys.Insert, FormatKeyString(CttKeyCodes.KEY_INS));

            mKeyFormDictionary.Add(Keys.PageUp, FormatKeyString(CttKeyCodes.KEY_PG_UP));
            mKeyFormDictionary.Add(Keys.PageDown, FormatKeyString(CttKeyCodes.KEY_PG_DN));

            mKeyFormDictionary.Add(Keys.Tab, new string('\t', 1));

            mKeyFormDictionary.Add(Keys.Escape, new string('\x1B', 1));

            mKeyFormDictionary.Add(Keys.F1, FormatKeyString(CttKeyCodes.KEY_F1));
            mKeyFormDictionary.Add(Keys.F2, FormatKeyString(CttKeyCodes.KEY_F2));
            mKeyFormDictionary.Add(Keys.F3, FormatKeyString(CttKeyCodes.KEY_F3));
            mKeyFormDictionary.Add(Keys.F4, FormatKeyString(CttKeyCodes.KEY_F4));
            mKeyFormDictionary.Add(Keys.F5, FormatKeyString(CttKeyCodes.KEY_F5));
            mKeyFormDictionary.Add(Keys.F6, FormatKeyString(CttKeyCodes.KEY_F6));
            mKeyFormDictionary.Add(Keys.F7, FormatKeyString(CttKeyCodes.KEY_F7));
            mKeyFormDictionary.Add(Keys.F8, FormatKeyString(CttKeyCodes.KEY_F8));
            mKeyFormDictionary.Add(Keys.F9, FormatKeyString(CttKeyCodes.KEY_F9));
            mKeyFormDictionary.Add(Keys.F10, FormatKeyString(CttKeyCodes.KEY_F10));
            mKeyFormDictionary.Add(Keys.F11, FormatKeyString(CttKeyCodes.KEY_F11));
            mKeyFormDictionary.Add(Keys.F12, FormatKeyString(CttKeyCodes.KEY_F12));
            mKeyFormDictionary.Add(Keys.F13, FormatKeyString(CttKeyCodes.KEY_F13));
            mKeyFormDictionary.Add(Keys.F14, FormatKeyString(CttKeyCodes.KEY_F14));
            mKeyFormDictionary.Add(Keys.F15, FormatKeyString(CttKeyCodes.KEY_F15));
            mKeyFormDictionary.Add(Keys.F16, FormatKeyString(CttKeyCodes.KEY_F16));

            // 65545 is Keys.Shift (0x10000) combined with Keys.Tab (9), stored as a plain int.
            // ConvertTo finds it through its (int)vKey lookup when the Shift+Tab Keys value misses
            // the boxed-Keys lookup.
            mKeyFormDictionary.Add(65545, FormatKeyString(CttKeyCodes.KEY_SHIFT_TAB));
            mKeyFormDictionary.Add(Keys.Back, new string('\b', 1));

            mKeyFormDictionary.Add(Keys.Print, FormatKeyString(CttKeyCodes.KEY_PRINT_SCRN));

            // Host DELETE sends Backspace (char 8), which differs from DELETECHAR below, which
            // sends CTT Del code 83. Its reverse string "\b" has no 0xFF prefix, so ConvertFrom
            // maps it through the first-char fallback, giving (HostKeys)8.
            AddKeyPair(HostKeys.DELETE, Backspace);

            AddKeyPair(HostKeys.DOWNARROW, CttKeyCodes.KEY_DOWN_ARROW);
            AddKeyPair(HostKeys.LEFTARROW, CttKeyCodes.KEY_LEFT_ARROW);
            AddKeyPair(HostKeys.RIGHTARROW, CttKeyCodes.KEY_RIGHT_ARROW);
            AddKeyPair(HostKeys.UPARROW, CttKeyCodes.KEY_UP_ARROW);

            AddKeyPair(HostKeys.DELETECHAR, CttKeyCodes.KEY_DEL);
            AddKeyPair(HostKeys.ENDKEY, CttKeyCodes.KEY_END);

            // ENTER, NEWLINE and TAB likewise use bare chars 13, 10 and 9. ConvertFrom turns "\r"
            // into (HostKeys)13 by its char code.
            AddKeyPair(HostKeys.ENTER, Enter);

            AddKeyPair(HostKeys.HOME, CttKeyCodes.KEY_HOME);
            AddKeyPair(HostKeys.INSERT, CttKeyCodes.KEY_INS);
            AddKeyPair(HostKeys.NEWLINE, LineFeed);

            AddKeyPair(HostKeys.PAGEUP, CttKeyCodes.KEY_PG_UP);
            AddKeyPair(HostKeys.PAGEDOWN, CttKeyCodes.KEY_PG_DN);

            // PA1 sends the Print Screen code 189, the same sequence that Keys.Print produces
            // through the form table.
            AddKeyPair(HostKeys.PA1, CttKeyCodes.KEY_PRINT_SCRN);
            AddKeyPair(HostKeys.TAB, Tab);

            AddKeyPair(HostKeys.FUNCTION1, CttKeyCodes.KEY_F1);
            AddKeyPair(HostKeys.FUNCTION2, CttKeyCodes.KEY_F2);
            AddKeyPair(HostKeys.FUNCTION3, CttKeyCodes.KEY_F3);
            AddKeyPair(HostKeys.FUNCTION4, CttKeyCodes.KEY_F4);
            AddKeyPair(HostKeys.FUNCTION5, CttKeyCodes.KEY_F5);
            AddKeyPair(HostKeys.FUNCTION6, CttKeyCodes.KEY_F6);
            AddKeyPair(HostKeys.FUNCTION7, CttKeyCodes.KEY_F7);
            AddKeyPair(HostKeys.FUNCTION8, CttKeyCodes.KEY_F8);
            AddKeyPair(HostKeys.FUNCTION9, CttKeyCodes.KEY_F9);

            AddKeyPair(HostKeys.FUNCTION10, CttKeyCodes.KEY_F10);
            AddKeyPair(HostKeys.FUNCTION11, CttKeyCodes.KEY_F11);
            AddKeyPair(HostKeys.FUNCTION12, CttKeyCodes.KEY_F12);
            AddKeyPair(HostKeys.FUNCTION13, CttKeyCodes.KEY_F13);
            AddKeyPair(HostKeys.FUNCTION14, CttKeyCodes.KEY_F14);
            AddKeyPair(HostKeys.FUNCTION15, CttKeyCodes.KEY_F15);
            AddKeyPair(HostKeys.FUNCTION16, CttKeyCodes.KEY_F16);
        }

        /// <summary>
        /// String is the only source type added; any other type defers to the base TypeConverter.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(System.String))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Reports string as a destination. For values it cannot map, ConvertTo returns null rather
        /// than throwing.
        /// </summary>
        public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Type destinationType)
        {
            if (destinationType == typeof(System.String))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is System.String)
            {
                // 0xFF-prefixed sequences found in the two-way table are looked up there. Any other
                // string is read as the code of its first char, so "A" gives (HostKeys)65 and an
                // empty string throws IndexOutOfRangeException.
                if (((System.String)value).StartsWith("\u00FF", StringComparison.Ordinal) && mWinHllapiKeyDictionary.Contains(value))
                {
                    // For example, U+00FF followed by char 72 is found and gives HostKeys.UPARROW.
                    // U+00FF followed by char 16 is not registered, so it misses the table and
                    // gives (HostKeys)255.
                    return (HostKeys)mWinHllapiKeyDictionary[value];
                }

                return (HostKeys)((System.String)value)[0];
            }

            // Non-string values go to the base converter, which throws NotSupportedException.
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            // Only string is handled here; any other destination goes to the base class. A value
            // of any type other than Keys, HostKeys or Char falls through to the final null.
            if (destinationType == typeof(System.String))
            {
                if (value is System.Windows.Forms.Keys)
                {
                    System.Windows.Forms.Keys vKey = (System.Windows.Forms.Keys)value;
                    // Hashtable compares boxed keys with Equals, which also checks the type, so a
                    // Keys value and the int 65545 are different keys. The second lookup reaches
                    // entries stored as int.
                    if (mKeyFormDictionary.Contains(vKey))
                    {
                        return (System.String)mKeyFormDictionary[vKey];
                    }
                    else if (mKeyFormDictionary.Contains((int)vKey))
                    {
                        return (System.String)mKeyFormDictionary[(int)vKey];
                    }
                    else
                    {
                        // Unmapped keys, such as Keys.A, yield null rather than a string.
                        return null;
                    }
                }

                if (value is RaltaRix.Adapters.Text.Utilities.HostKeys)
                {
                    HostKeys oseKey = (RaltaRix.Adapters.Text.Utilities.HostKeys)value;
                    // A registered HostKeys gets its host sequence. For example,
                    // HostKeys.FUNCTION1 gives U+00FF followed by char 59.
                    if (mWinHllapiKeyDictionary.Contains(oseKey))
                    {
                        return (System.String)mWinHllapiKeyDictionary[oseKey];
                    }
                    else
                    {
                        // An unregistered HostKeys is sent as the char with the same numeric code,
                        // which mirrors ConvertFrom's first-char fallback. So (HostKeys)65 gives
                        // "A", and ConvertFrom turns "A" back into (HostKeys)65.
                        return new String((char)oseKey, 1);
                    }
                }

                if (value is System.Char)
                {
                    Char keyChar = (Char)value;
                    // The char table is checked first so that Backspace (8), which lies below the
                    // printable range, still maps to a string.
                    if (mKeyCharDictionary.Contains((int)keyChar))
                    {
                        return (String)mKeyCharDictionary[(int)keyChar];
                    }
                    else if (keyChar >= 32 && keyChar <= 126) // From Space to ~ - See ascii table.
                    {
                        // This is a printable character
                        return new String(keyChar, 1);
                    }
                    else
                    {
                        // this is an unknown key code. It must be a non-printable char.
                        return null;
                    }
                }
            }
            else
            {
                return base.ConvertTo(context, culture, value, destinationType);
            }

            // Reached for a string destination when value is null or is not a Keys, HostKeys or
            // Char.
            return null;
        }

        /// <summary>
        /// Builds the two-char host sequence: U+00FF, then the char whose code is the enum value.
        /// For example, KEY_HOME (71) gives U+00FF followed by 'G'.
        /// </summary>
        private String FormatKeyString(CttKeyCodes keyCode)
        {
            return new String('ÿ', 1) + new String((char)keyCode, 1); // 0xFF and key code
        }

        /// <summary>
        /// Registers both directions for a CTT code. ConvertTo can then go from HostKeys to the
        /// 0xFF sequence, and ConvertFrom can go from that sequence back to the HostKeys.
        /// </summary>
        private void AddKeyPair(HostKeys hostKey, CttKeyCodes cttKey)
        {
            mWinHllapiKeyDictionary.Add(hostKey, FormatKeyString(cttKey));
            mWinHllapiKeyDictionary.Add(FormatKeyString(cttKey), hostKey);
        }

        /// <summary>
        /// Same two-way registration for a bare char code. The string is a single char, such as
        /// "\t" for Tab (9), and carries no 0xFF prefix.
        /// </summary>
        private void AddKeyPair(HostKeys hostKey, Int32 key)
        {
            mWinHllapiKeyDictionary.Add(hostKey, new String((char)key, 1));
            mWinHllapiKeyDictionary.Add(new String((char)key, 1), hostKey);
        }
    }
}
