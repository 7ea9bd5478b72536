/*
 * Converts between strings and the HostKeys enumeration through the TypeConverter contract.
 * Parsing accepts either an "@"-prefixed enum name or a single character whose code becomes the
 * enum value. Formatting goes through two lookup tables built in the constructor. A HostKeys value
 * first maps to either a fixed token or a Windows Forms Keys value, and a Keys value then maps to
 * its angle-bracket token. At either step, a value with no entry falls back to the character whose
 * code equals the value. Both tables are filled once per instance and only read afterwards.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;
using RaltaRix.Adapters.Text.Utilities;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.COM
{
    /// <summary>
    /// This class converts a string to/from a HostKeys Type
    /// </summary>
    public class EXTRACOMHostKeysConverter : TypeConverter
    {
        /// <summary>
        /// Maps Keys values, including the combinations Shift+Tab and Control+R, to the bracketed
        /// tokens returned by ConvertTo; two keys can share a token, as Escape and Control+R both
        /// give "&lt;reset&gt;".
        /// </summary>
        private Hashtable mKeyFormDictionary;
        /// <summary>
        /// Maps each HostKeys value either to a Keys value, which ConvertTo formats through
        /// mKeyFormDictionary, or to a finished token string for host functions that have no entry
        /// among the Keys tokens.
        /// </summary>
        private Hashtable mHostKeysDictionary;
        /// <summary>
        /// Builds both tables afresh for every converter instance; nothing is shared between
        /// instances.
        /// </summary>
        public EXTRACOMHostKeysConverter()
        {
            // Hashtable.Add throws ArgumentException on a repeated key, so every entry added below
            // must use a distinct key or construction fails.
            mKeyFormDictionary = new Hashtable();
            mHostKeysDictionary = new Hashtable();
            mKeyFormDictionary.Add(Keys.Down, "<down>");
            mKeyFormDictionary.Add(Keys.Left, "<left>");
            mKeyFormDictionary.Add(Keys.Right, "<right>");
            mKeyFormDictionary.Add(Keys.Up, "<up>");
            mKeyFormDictionary.Add(Keys.Delete, "<delete>");
            mKeyFormDictionary.Add(Keys.End, "<end>");
            mKeyFormDictionary.Add(Keys.Enter, "<enter>");
            mKeyFormDictionary.Add(Keys.Home, "<home>");
            mKeyFormDictionary.Add(Keys.Insert, "<insert>");
            mKeyFormDictionary.Add(Keys.Tab, "<tab>");
            mKeyFormDictionary.Add(Keys.Escape, "<reset>");
            mKeyFormDictionary.Add(Keys.F1, "<pf1>");
            mKeyFormDictionary.Add(Keys.F2, "<pf2>");
            mKeyFormDictionary.Add(Keys.F3, "<pf3>");
            mKeyFormDictionary.Add(Keys.F4, "<pf4>");
            mKeyFormDictionary.Add(Keys.F5, "<pf5>");
            mKeyFormDictionary.Add(Keys.F6, "<pf6>");
            mKeyFormDictionary.Add(Keys.F7, "<pf7>");
            mKeyFormDictionary.Add(Keys.F8, "<pf8>");
            mKeyFormDictionary.Add(Keys.F9, "<pf9>");
            mKeyFormDictionary.Add(Keys.F10, "<pf10>");
            mKeyFormDictionary.Add(Keys.F11, "<pf11>");
            mKeyFormDictionary.Add(Keys.F12, "<pf12>");
            mKeyFormDictionary.Add(Keys.F13, "<pf13>");
            mKeyFormDictionary.Add(Keys.F14, "<pf14>");
            mKeyFormDictionary.Add(Keys.F15, "<pf15>");
            mKeyFormDictionary.Add(Keys.F16, "<pf16>");
            mKeyFormDictionary.Add(Keys.F17, "<pf17>");
            mKeyFormDictionary.Add(Keys.F18, "<pf18>");
            mKeyFormDictionary.Add(Keys.F19, "<pf19>");
            mKeyFormDictionary.Add(Keys.F20, "<pf20>");
            mKeyFormDictionary.Add(Keys.F21, "<pf21>");
            mKeyFormDictionary.Add(Keys.F22, "<pf22>");
            mKeyFormDictionary.Add(Keys.F23, "<pf23>");
            mKeyFormDictionary.Add(Keys.F24, "<pf24>");
            // The combined flags form one key, and lookups match only the exact combination, so
            // Shift+Tab gives "<backtab>" while Tab alone gives "<tab>".
            mKeyFormDictionary.Add(Keys.Shift | Keys.Tab, "<backtab>");
            mKeyFormDictionary.Add(Keys.Control | Keys.R, "<reset>");
            mKeyFormDictionary.Add(Keys.Attn, "<attn>");
            mKeyFormDictionary.Add(Keys.Back, "<backspace>");
            mKeyFormDictionary.Add(Keys.Clear, "<clear>");
            mKeyFormDictionary.Add(Keys.EraseEof, "<eraseeof>");
            mKeyFormDictionary.Add(Keys.Print, "<print>");
            mKeyFormDictionary.Add(Keys.Shift, "<shifton>");
            mHostKeysDictionary.Add(HostKeys.ExhostkeyAttn, Keys.Attn);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyBackSpace, Keys.Back);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyClear, Keys.Clear);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyCursorDown, Keys.Down);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyCursorLeft, Keys.Left);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyCursorRight, Keys.Right);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyCursorUp, Keys.Up);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyDelete, Keys.Delete);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyEnd, Keys.End);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyEnter, Keys.Enter);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyEraseEof, Keys.EraseEof);
            // Entries holding strings skip mKeyFormDictionary and are returned as they stand by
            // ConvertTo.
            mHostKeysDictionary.Add(HostKeys.ExhostkeyFieldMark, "<fieldmark>");
            mHostKeysDictionary.Add(HostKeys.ExhostkeyFieldMinus, "<fieldminus>");
            mHostKeysDictionary.Add(HostKeys.ExhostkeyFieldPlus, "<fieldplus>");
            mHostKeysDictionary.Add(HostKeys.ExhostkeyHome, Keys.Home);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyInsert, Keys.Insert);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyMultiply, Keys.Print);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyNewLine, "<newline>");
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPrint, Keys.Print);
            // Reset is stored as Keys.Escape, so it formats as "<reset>" through the second table.
            mHostKeysDictionary.Add(HostKeys.ExhostkeyReset, Keys.Escape);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyShiftOn, Keys.Shift);
            mHostKeysDictionary.Add(HostKeys.ExhostkeySysReq, "<sysreq>");
            mHostKeysDictionary.Add(HostKeys.ExhostkeyTab, Keys.Tab);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPa1, "<pa1>");
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPa2, "<pa2>");
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPa3, "<pa3>");
            // PF entries reuse the function-key tokens, so ExhostkeyPF3 becomes Keys.F3 and then
            // "<pf3>".
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF1, Keys.F1);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF2, Keys.F2);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF3, Keys.F3);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF4, Keys.F4);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF5, Keys.F5);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF6, Keys.F6);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF7, Keys.F7);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF8, Keys.F8);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF9, Keys.F9);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF10, Keys.F10);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF11, Keys.F11);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF12, Keys.F12);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF13, Keys.F13);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF14, Keys.F14);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF15, Keys.F15);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF16, Keys.F16);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF17, Keys.F17);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF18, Keys.F18);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF19, Keys.F19);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF20, Keys.F20);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF21, Keys.F21);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF22, Keys.F22);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF23, Keys.F23);
            mHostKeysDictionary.Add(HostKeys.ExhostkeyPF24, Keys.F24);
        }

        /// <summary>
        /// Strings are accepted as a source; every other source type is left to the base
        /// TypeConverter decision.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);

        }

        /// <summary>
        /// Strings are accepted as a destination; every other destination type is left to the base
        /// TypeConverter decision, although ConvertTo itself returns null for them.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, System.Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// Overriden to provide conversion mechanism to convert a string to HostKeys
        /// </summary>
        /// <remarks>
        /// <para>Since HostKeys are limited in number, It just returns the first character if there are multiple characters i.e. String
        /// </para>
        /// </remarks>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {

            // An empty string throws IndexOutOfRangeException at the first-character index. Any
            // other string not starting with "@", and "@" alone, yields the enum value of its first
            // character, so "ab" converts the same as "a".
            if (value is string)
            {
                // The length check keeps a lone "@" out of this branch. The text after "@" must be
                // something Enum.Parse accepts for HostKeys, such as an exact, case-sensitive
                // member name; otherwise Enum.Parse throws ArgumentException. For example,
                // "@ExhostkeyEnter" gives ExhostkeyEnter.
                if (((string)value).StartsWith("@") && ((string)value).Length > 1)
                {
                    return (HostKeys)Enum.Parse(typeof(HostKeys), ((string)value).Substring(1));
                }
                //if there are multiple characters, return the first character
                return (HostKeys)((string)value)[0];
            }
            // Non-string values, null included, go to the base converter, which throws
            // NotSupportedException.
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Produces strings only; for any other destination type it returns null rather than
        /// throwing.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value is HostKeys)
                {
                    HostKeys key = (HostKeys)value;
                    // HostKeys values missing from the table fall through to the single-character
                    // form below.
                    if (mHostKeysDictionary.Contains(key))
                    {
                        if (mHostKeysDictionary[key] is Keys)
                        {
                            // Re-enters this method with the mapped Keys value, which takes the
                            // Keys branch. For example, ExhostkeyCursorUp maps to Keys.Up, which
                            // returns "<up>". The recursion is one level deep, because the Keys
                            // branch never calls back.
                            return ConvertTo(context, culture, (Keys)mHostKeysDictionary[key], typeof(string));
                        }
                        else
                        {
                            if (mHostKeysDictionary[key] is string)
                            {
                                return (string)mHostKeysDictionary[key];
                            }
                            else
                            {
                                // Reached only if a table entry holds something other than a Keys
                                // value or a string.
                                throw new BaseApplicationException(string.Format("HostKeysConverter could not convert {0} to type {1}", value, destinationType));
                            }
                        }
                    }
                    // Mirrors the character cast in ConvertFrom: a value parsed from "a" formats
                    // back as "a", unless its numeric value is also a key in mHostKeysDictionary.
                    return new string((char)key, 1);
                }
                //if Value is Keys
                if (value is Keys)
                {
                    Keys key = (Keys)value;
                    // The lookup uses the exact Keys value with its modifiers, so a modifier
                    // combination without its own entry falls through to the cast below.
                    if (mKeyFormDictionary.Contains(key))
                    {
                        return (string)mKeyFormDictionary[key];
                    }
                    // Keys with no token become the single character whose code equals the Keys
                    // value.
                    return new string((char)key, 1);
                }

                // Values that are neither HostKeys nor Keys go to the base converter, which for a
                // string destination returns the value's ToString text.
                return base.ConvertTo(context, culture, value, destinationType);
            }
            return null;
        }

    }
}
