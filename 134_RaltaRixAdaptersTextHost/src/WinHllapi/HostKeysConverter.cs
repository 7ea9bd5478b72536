/*
 * Translates between key values and the WinHllapi key strings, where most keys are an "@" sequence
 * such as "@E" and printable characters stand for themselves. The constructor fills three tables
 * once, and after that they are only read. One table is keyed by character codes. One is keyed by
 * Windows Forms Keys values, plus two modifier combinations stored as plain ints. The third holds
 * HostKeys-to-string entries and the matching string-to-HostKeys entries side by side. ConvertTo
 * picks a table by the runtime type of the value (Keys, HostKeys or char) when a string is wanted,
 * and ConvertFrom uses the reverse entries to turn a string back into HostKeys.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Globalization;
using System.Collections;

using RaltaRix.Adapters.Text.Utilities;

namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
    /// <summary>
    /// This converter allows us to show the keys list as an 
    /// easier to understand list of values. 
    /// </summary>
    public class HostKeysConverter : TypeConverter
    {
        // At this time we cant just add these constants to the .NET sent Key Enum.
        public const int Backspace = 8;
        /// <summary>
        /// These are character codes, not Keys values. The char branch of ConvertTo looks a char up
        /// by its int code, so each constant must equal the code of the char it stands for: Enter
        /// is 13, the code of '\r', and AtSign is 64, the code of '@'.
        /// </summary>
        public const int Enter = 13;
        public const int Tab = 9;
        public const int AtSign = 64;
        public const int ControlR = 18;

        /// <summary>
        /// Maps a Keys value to its key string; it is read only by the Keys branch of ConvertTo.
        /// Most entries are boxed as Keys, but the modifier combinations are boxed as int.
        /// </summary>
        private Hashtable mKeyFormDictionary;
        /// <summary>
        /// Maps a boxed int character code to its key string; it is read only by the char branch of
        /// ConvertTo, before the printable-range test.
        /// </summary>
        private Hashtable mKeyCharDictionary;
        /// <summary>
        /// Holds both directions in one Hashtable: HostKeys keys map to strings for ConvertTo, and
        /// string keys map back to HostKeys for ConvertFrom. The two kinds of key never clash,
        /// because a boxed enum and a string are never equal.
        /// </summary>
        private Hashtable mWinHllapiKeyDictionary;


        /// <summary>
        /// Constructor
        /// </summary>
        public HostKeysConverter()
        {
            // Hashtable.Add throws ArgumentException when the key is already present, so every key
            // added below must be distinct within its own table or construction fails.
            mKeyFormDictionary = new Hashtable();
            mKeyCharDictionary = new Hashtable();
            mWinHllapiKeyDictionary = new Hashtable();

            // These are not really but close enough...
            mKeyCharDictionary.Add(Backspace, "@<");
            // The keys here are boxed ints, so ConvertTo must look them up with (int)c, since a
            // boxed char would not match. Backspace 8 gives "@<", Tab 9 gives "@T" and ControlR 18
            // gives "@R".
            mKeyCharDictionary.Add(Enter, "@E");
            mKeyCharDictionary.Add(Tab, "@T");
            mKeyCharDictionary.Add(ControlR, "@R");
            mKeyCharDictionary.Add(AtSign, "@@");

            // Keyed by boxed Keys values. A boxed Keys and a boxed int with the same number are
            // different Hashtable keys, which is why ConvertTo tries both lookups.
            mKeyFormDictionary.Add(Keys.Down, "@V");
            mKeyFormDictionary.Add(Keys.Left, "@L");
            mKeyFormDictionary.Add(Keys.Right, "@Z");
            mKeyFormDictionary.Add(Keys.Up, "@U");
            mKeyFormDictionary.Add(Keys.Delete, "@D");
            mKeyFormDictionary.Add(Keys.End, "@q");
            mKeyFormDictionary.Add(Keys.Enter, "@E");
            mKeyFormDictionary.Add(Keys.Home, "@0");
            mKeyFormDictionary.Add(Keys.Insert, "@I");
            mKeyFormDictionary.Add(Keys.PageUp, "@u");
            mKeyFormDictionary.Add(Keys.PageDown, "@v");
            mKeyFormDictionary.Add(Keys.Tab, "@T");
            mKeyFormDictionary.Add(Keys.Escape, "@R");
            mKeyFormDictionary.Add(Keys.F1, "@1");
            mKeyFormDictionary.Add(Keys.F2, "@2");
            mKeyFormDictionary.Add(Keys.F3, "@3");
            mKeyFormDictionary.Add(Keys.F4, "@4");
            mKeyFormDictionary.Add(Keys.F5, "@5");
            mKeyFormDictionary.Add(Keys.F6, "@6");
            mKeyFormDictionary.Add(Keys.F7, "@7");
            mKeyFormDictionary.Add(Keys.F8, "@8");
            mKeyFormDictionary.Add(Keys.F9, "@9");
            mKeyFormDictionary.Add(Keys.F10, "@a");
            mKeyFormDictionary.Add(Keys.F11, "@b");
            mKeyFormDictionary.Add(Keys.F12, "@c");
            mKeyFormDictionary.Add(Keys.F13, "@d");
            mKeyFormDictionary.Add(Keys.F14, "@e");
            mKeyFormDictionary.Add(Keys.F15, "@f");
            mKeyFormDictionary.Add(Keys.F16, "@g");
            mKeyFormDictionary.Add(Keys.F17, "@h");
            mKeyFormDictionary.Add(Keys.F18, "@i");
            mKeyFormDictionary.Add(Keys.F19, "@j");
            mKeyFormDictionary.Add(Keys.F20, "@k");
            mKeyFormDictionary.Add(Keys.F21, "@l");
            mKeyFormDictionary.Add(Keys.F22, "@m");
            mKeyFormDictionary.Add(Keys.F23, "@n");
            mKeyFormDictionary.Add(Keys.F24, "@o");
            // These control mappings might not be right....
            mKeyFormDictionary.Add((int)(Keys.Shift | Keys.Tab), "@B");
            // This entry and the Shift+Tab one above are stored under int keys because the
            // combined value is cast to int, so ConvertTo only finds them on its second, (int)key
            // lookup. Escape and Ctrl+R both give "@R".
            mKeyFormDictionary.Add((int)(Keys.Control | Keys.R), "@R");
            mKeyFormDictionary.Add(Keys.Attn, "@A@Q");
            mKeyFormDictionary.Add(Keys.Back, "@<");
            mKeyFormDictionary.Add(Keys.Clear, "@C");
            mKeyFormDictionary.Add(Keys.Select, "@A@J");
            mKeyFormDictionary.Add(Keys.EraseEof, "@F");
            mKeyFormDictionary.Add(Keys.Help, "@H");
            mKeyFormDictionary.Add(Keys.Print, "@A@t");
            // Top-row digit keys give the digit itself with no "@" prefix.
            mKeyFormDictionary.Add(Keys.D0, "0");
            mKeyFormDictionary.Add(Keys.D1, "1");
            mKeyFormDictionary.Add(Keys.D2, "2");
            mKeyFormDictionary.Add(Keys.D3, "3");
            mKeyFormDictionary.Add(Keys.D4, "4");
            mKeyFormDictionary.Add(Keys.D5, "5");
            mKeyFormDictionary.Add(Keys.D6, "6");
            mKeyFormDictionary.Add(Keys.D7, "7");
            mKeyFormDictionary.Add(Keys.D8, "8");
            mKeyFormDictionary.Add(Keys.D9, "9");
          
            // Forward entries map each HostKeys value to its key string. Each string here is also
            // added as a key in the reverse block below, so a string produced by ConvertTo for a
            // HostKeys value can be fed back to ConvertFrom to get the same value.
            mWinHllapiKeyDictionary.Add(HostKeys.AtKey, "@@");
            mWinHllapiKeyDictionary.Add(HostKeys.Attn, "@A");
            mWinHllapiKeyDictionary.Add(HostKeys.Cancel, "@$");
            mWinHllapiKeyDictionary.Add(HostKeys.ClearKey, "@A@Q");
            mWinHllapiKeyDictionary.Add(HostKeys.BackspaceKey, "@<");
            mWinHllapiKeyDictionary.Add(HostKeys.EraseEof, "@C");
            mWinHllapiKeyDictionary.Add(HostKeys.ErrorReset, "@A@Y");
            mWinHllapiKeyDictionary.Add(HostKeys.DownArrow, "@V");
            mWinHllapiKeyDictionary.Add(HostKeys.LeftArrow, "@L");
            mWinHllapiKeyDictionary.Add(HostKeys.RightArrow, "@Z");
            mWinHllapiKeyDictionary.Add(HostKeys.Sysreq, "@A@J");
            mWinHllapiKeyDictionary.Add(HostKeys.UpArrow, "@U");
            mWinHllapiKeyDictionary.Add(HostKeys.DeleteKey, "@D");
            mWinHllapiKeyDictionary.Add(HostKeys.DupKey, "@S@x");
            mWinHllapiKeyDictionary.Add(HostKeys.EndKey, "@q");
            mWinHllapiKeyDictionary.Add(HostKeys.EnterKey, "@E");
            mWinHllapiKeyDictionary.Add(HostKeys.F1, "@F");
            mWinHllapiKeyDictionary.Add(HostKeys.F2, "@A@F");
            mWinHllapiKeyDictionary.Add(HostKeys.F3, "@A@E");
            mWinHllapiKeyDictionary.Add(HostKeys.FieldMark, "@S@y");
            mWinHllapiKeyDictionary.Add(HostKeys.F4, "@A@-");
            mWinHllapiKeyDictionary.Add(HostKeys.F5, "@A@+");
            mWinHllapiKeyDictionary.Add(HostKeys.F6, "@H");
            mWinHllapiKeyDictionary.Add(HostKeys.F7, "@A@X");
            mWinHllapiKeyDictionary.Add(HostKeys.F8, "@0");
            mWinHllapiKeyDictionary.Add(HostKeys.F9, "@I");
            mWinHllapiKeyDictionary.Add(HostKeys.F10, "@A@I");
            mWinHllapiKeyDictionary.Add(HostKeys.F11, "@P");
            mWinHllapiKeyDictionary.Add(HostKeys.F12, "@B");
            mWinHllapiKeyDictionary.Add(HostKeys.HomeKey, "@N");
            mWinHllapiKeyDictionary.Add(HostKeys.InsertKey, "@u");
            mWinHllapiKeyDictionary.Add(HostKeys.PagedownKey, "@v");
            mWinHllapiKeyDictionary.Add(HostKeys.PrintKey, "@A@t");
            mWinHllapiKeyDictionary.Add(HostKeys.Reset, "@A@<");
            mWinHllapiKeyDictionary.Add(HostKeys.Rollup, "@R");
            mWinHllapiKeyDictionary.Add(HostKeys.ScrollLock, "@S");
            mWinHllapiKeyDictionary.Add(HostKeys.ScrollDown, "@A@H");
            mWinHllapiKeyDictionary.Add(HostKeys.TabKey, "@T");
            mWinHllapiKeyDictionary.Add(HostKeys.Wordtab, "@A@C");
            mWinHllapiKeyDictionary.Add(HostKeys.A, "@x");
            mWinHllapiKeyDictionary.Add(HostKeys.B, "@y");
            mWinHllapiKeyDictionary.Add(HostKeys.C, "@z");
            mWinHllapiKeyDictionary.Add(HostKeys.Plus, "@+");
            mWinHllapiKeyDictionary.Add(HostKeys.Percent, "@%");
            mWinHllapiKeyDictionary.Add(HostKeys.Ampersand, "@&");
            mWinHllapiKeyDictionary.Add(HostKeys.Asterick, "@’");
            mWinHllapiKeyDictionary.Add(HostKeys.LeftParen, "@(");
            mWinHllapiKeyDictionary.Add(HostKeys.RightParen, "@)");
            mWinHllapiKeyDictionary.Add(HostKeys.GreaterThanSign, "@*");
            mWinHllapiKeyDictionary.Add(HostKeys.Zero, "@1");
            mWinHllapiKeyDictionary.Add(HostKeys.One, "@2");
            mWinHllapiKeyDictionary.Add(HostKeys.Two, "@3");
            mWinHllapiKeyDictionary.Add(HostKeys.Three, "@4");
            mWinHllapiKeyDictionary.Add(HostKeys.Four, "@5");
            mWinHllapiKeyDictionary.Add(HostKeys.Five, "@6");
            mWinHllapiKeyDictionary.Add(HostKeys.Six, "@7");
            mWinHllapiKeyDictionary.Add(HostKeys.Seven, "@8");
            mWinHllapiKeyDictionary.Add(HostKeys.Eight, "@9");
            mWinHllapiKeyDictionary.Add(HostKeys.Nine, "@a");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseA, "@b");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseB, "@c");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseC, "@d");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseD, "@e");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseE, "@f");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseF, "@g");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseG, "@h");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseH, "@i");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseI, "@j");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseJ, "@k");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseK, "@l");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseL, "@m");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseM, "@n");
            mWinHllapiKeyDictionary.Add(HostKeys.LowerCaseN, "@o");

            // Reverse entries...
            mWinHllapiKeyDictionary.Add("@@", HostKeys.AtKey);
            // Reverse entries for ConvertFrom. Adding the same string twice would throw, so each
            // key string maps to exactly one HostKeys value.
            mWinHllapiKeyDictionary.Add("@A", HostKeys.Attn);
            mWinHllapiKeyDictionary.Add("@$", HostKeys.Cancel);
            mWinHllapiKeyDictionary.Add("@A@Q", HostKeys.ClearKey);
            mWinHllapiKeyDictionary.Add("@<", HostKeys.BackspaceKey);
            mWinHllapiKeyDictionary.Add("@C", HostKeys.EraseEof);
            mWinHllapiKeyDictionary.Add("@A@Y", HostKeys.ErrorReset);
            mWinHllapiKeyDictionary.Add("@V", HostKeys.DownArrow);
            mWinHllapiKeyDictionary.Add("@L", HostKeys.LeftArrow);
            mWinHllapiKeyDictionary.Add("@Z", HostKeys.RightArrow);
            mWinHllapiKeyDictionary.Add("@A@J", HostKeys.Sysreq);
            mWinHllapiKeyDictionary.Add("@U", HostKeys.UpArrow);
            mWinHllapiKeyDictionary.Add("@D", HostKeys.DeleteKey);
            mWinHllapiKeyDictionary.Add("@S@x", HostKeys.DupKey);
            mWinHllapiKeyDictionary.Add("@q", HostKeys.EndKey);
            mWinHllapiKeyDictionary.Add("@E", HostKeys.EnterKey);
            mWinHllapiKeyDictionary.Add("@F", HostKeys.F1);
            mWinHllapiKeyDictionary.Add("@A@F", HostKeys.F2);
            mWinHllapiKeyDictionary.Add("@A@E", HostKeys.F3);
            mWinHllapiKeyDictionary.Add("@S@y", HostKeys.FieldMark);
            mWinHllapiKeyDictionary.Add("@A@-", HostKeys.F4);
            mWinHllapiKeyDictionary.Add("@A@+", HostKeys.F5);
            mWinHllapiKeyDictionary.Add("@H", HostKeys.F6);
            mWinHllapiKeyDictionary.Add("@A@X", HostKeys.F7);
            mWinHllapiKeyDictionary.Add("@0", HostKeys.F8);
            mWinHllapiKeyDictionary.Add("@I", HostKeys.F9);
            mWinHllapiKeyDictionary.Add("@A@I", HostKeys.F10);
            mWinHllapiKeyDictionary.Add("@P", HostKeys.F11);
            mWinHllapiKeyDictionary.Add("@B", HostKeys.F12);
            mWinHllapiKeyDictionary.Add("@N", HostKeys.HomeKey);
            mWinHllapiKeyDictionary.Add("@u", HostKeys.InsertKey);
            mWinHllapiKeyDictionary.Add("@v", HostKeys.PagedownKey);
            mWinHllapiKeyDictionary.Add("@A@t", HostKeys.PrintKey);
            mWinHllapiKeyDictionary.Add("@A@<", HostKeys.Reset);
            mWinHllapiKeyDictionary.Add("@R", HostKeys.Rollup);
            mWinHllapiKeyDictionary.Add("@S", HostKeys.ScrollLock);
            mWinHllapiKeyDictionary.Add("@A@H", HostKeys.ScrollDown);
            mWinHllapiKeyDictionary.Add("@T", HostKeys.TabKey);
            mWinHllapiKeyDictionary.Add("@A@C", HostKeys.Wordtab);
            mWinHllapiKeyDictionary.Add("@x", HostKeys.A);
            mWinHllapiKeyDictionary.Add("@y", HostKeys.B);
            mWinHllapiKeyDictionary.Add("@z", HostKeys.C);
            mWinHllapiKeyDictionary.Add("@+", HostKeys.Plus);
            mWinHllapiKeyDictionary.Add("@%", HostKeys.Percent);
            mWinHllapiKeyDictionary.Add("@&", HostKeys.Ampersand);
            mWinHllapiKeyDictionary.Add("@’", HostKeys.Asterick);
            mWinHllapiKeyDictionary.Add("@(", HostKeys.LeftParen);
            mWinHllapiKeyDictionary.Add("@)", HostKeys.RightParen);
            mWinHllapiKeyDictionary.Add("@*", HostKeys.GreaterThanSign);
            mWinHllapiKeyDictionary.Add("@1", HostKeys.Zero);
            mWinHllapiKeyDictionary.Add("@2", HostKeys.One);
            mWinHllapiKeyDictionary.Add("@3", HostKeys.Two);
            mWinHllapiKeyDictionary.Add("@4", HostKeys.Three);
            mWinHllapiKeyDictionary.Add("@5", HostKeys.Four);
            mWinHllapiKeyDictionary.Add("@6", HostKeys.Five);
            mWinHllapiKeyDictionary.Add("@7", HostKeys.Six);
            mWinHllapiKeyDictionary.Add("@8", HostKeys.Seven);
            mWinHllapiKeyDictionary.Add("@9", HostKeys.Eight);
            mWinHllapiKeyDictionary.Add("@a", HostKeys.Nine);
            mWinHllapiKeyDictionary.Add("@b", HostKeys.LowerCaseA);
            mWinHllapiKeyDictionary.Add("@c", HostKeys.LowerCaseB);
            mWinHllapiKeyDictionary.Add("@d", HostKeys.LowerCaseC);
            mWinHllapiKeyDictionary.Add("@e", HostKeys.LowerCaseD);
            mWinHllapiKeyDictionary.Add("@f", HostKeys.LowerCaseE);
            mWinHllapiKeyDictionary.Add("@g", HostKeys.LowerCaseF);
            mWinHllapiKeyDictionary.Add("@h", HostKeys.LowerCaseG);
            mWinHllapiKeyDictionary.Add("@i", HostKeys.LowerCaseH);
            mWinHllapiKeyDictionary.Add("@j", HostKeys.LowerCaseI);
            mWinHllapiKeyDictionary.Add("@k", HostKeys.LowerCaseJ);
            mWinHllapiKeyDictionary.Add("@l", HostKeys.LowerCaseK);
            mWinHllapiKeyDictionary.Add("@m", HostKeys.LowerCaseL);
            mWinHllapiKeyDictionary.Add("@n", HostKeys.LowerCaseM);
            mWinHllapiKeyDictionary.Add("@o", HostKeys.LowerCaseN);
            // The only reverse entry without a forward one. "@O" reads as HostKeys.Space, but
            // ConvertTo of HostKeys.Space finds no forward entry and falls back to the character
            // form of its numeric value.
            mWinHllapiKeyDictionary.Add("@O", HostKeys.Space);
        }
        
        /// <summary>
        /// Sees if we can convert from one type to another...
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Only strings are handled here; every other source type is left to the base
            // TypeConverter.
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Sees if we can convert from one type to another...
        /// </summary>
        /// <param name="context"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Only string output is handled here; other destination types are left to the base
            // TypeConverter.
            if (destinationType == typeof(string))
            {
                return true;
            }

            return base.CanConvertTo(context, destinationType);
        }


        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string strValue = value as string;
            if (strValue != null)
            {
                if (strValue.StartsWith("@"))
                {
                    // The string must be one of the reverse keys; the lookup result is unboxed
                    // straight to HostKeys with no check, and a lone "@" is not among them.
                    return (HostKeys)mWinHllapiKeyDictionary[strValue];
                }
                else
                {
                    // The string must be non-empty because index 0 is read; characters after the
                    // first are ignored.
                    return (HostKeys)strValue[0];
                }
            }

            return base.ConvertFrom(context, culture, value);
        }


        /// <summary>
        /// Produces only string output, and which table it uses depends on the runtime type of
        /// value. For a string destination, a value that is not Keys, HostKeys or char falls
        /// through to the final return and yields null.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value is Keys)
                {
                    Keys key = (Keys)value;

                    // The first lookup matches entries stored as boxed Keys, and the second
                    // matches the combinations stored as ints. For example, Keys.Shift | Keys.Tab
                    // is not found as a Keys key but is found as its int value, giving "@B".
                    if (mKeyFormDictionary.Contains(key))
                    {
                        return mKeyFormDictionary[key];
                    }
                    else if (mKeyFormDictionary.Contains((int)key))
                    {
                        return mKeyFormDictionary[(int)key];
                    }
                    else
                    {
                        // Keys with no entry in either form, such as letter keys or Keys.Shift |
                        // Keys.A, give null.
                        return null;
                    }
                }
                else if (value is HostKeys)
                {
                    HostKeys key = (HostKeys)value;

                    if (mWinHllapiKeyDictionary.Contains(key))
                    {
                        return mWinHllapiKeyDictionary[key];
                    }
                    else
                    {
                        // Fallback for HostKeys values with no forward entry: the numeric value
                        // becomes a one-character string, so a value of 65 gives "A". This matches
                        // how ConvertFrom reads a plain character back.
                        return (new String((char)key, 1));
                    }
                }
                else if (value is char)
                {
                    char c = (char)value;
                    // Checked before the printable range so that '@' (64) becomes "@@" rather than
                    // a lone "@", which ConvertFrom would take as the start of a key sequence.
                    // Likewise '\r' gives "@E" and '\b' gives "@<".
                    if (mKeyCharDictionary.Contains((int)c))
                    {
                        return mKeyCharDictionary[(int)c];
                    }
                    else if ((c >= ' ') && (c <= '~'))
                    {
                        // Printable ASCII from space through tilde passes through unchanged, so
                        // 'a' gives "a" and ' ' gives " ".
                        return new String(c, 1);
                    }
                    else
                    {
                        // Other control characters and anything above '~' give null. For example,
                        // '\n' (10) is not in the table and is below the printable range.
                        return null;
                    }
                }
            }
            else
            {
                // Non-string destinations are left entirely to the base TypeConverter.
                return base.ConvertTo(context, culture, value, destinationType);
            }

            // Reached only for a string destination when value is none of the three handled types,
            // for example a boxed int.
            return null;
        }

    }
}
