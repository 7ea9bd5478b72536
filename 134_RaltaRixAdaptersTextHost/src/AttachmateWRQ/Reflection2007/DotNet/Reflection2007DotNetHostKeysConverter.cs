/*
 * Translates key identifiers into the emulator's ControlKeyCode values through a TypeConverter.
 * The constructor fills two lookup tables that are only read afterwards. One table maps Windows
 * Forms Keys values, including modifier combinations, to ControlKeyCode. The other maps HostKeys
 * either straight to a ControlKeyCode or to a Keys value. ConvertTo resolves a HostKeys in one or
 * two steps: when the table gives a Keys value, that value is fed back into ConvertTo, which then
 * reads the first table.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Collections;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection2007.DotNet
{

    /// <summary>
    /// Converts only toward ControlKeyCode, and ConvertTo checks CanConvertTo before any lookup, so
    /// the two methods must stay in agreement about which destinations are supported.
    /// </summary>
    public class Reflection2007DotNetHostKeysConverter : TypeConverter
    {
        /// <summary>
        /// Keyed by boxed Keys values, valued by ControlKeyCode. A modifier combination such as
        /// Tab|Shift is stored as one combined Keys value, so a lookup matches only the exact same
        /// flags; Hashtable compares boxed enums by value, so any equal Keys value finds its entry.
        /// </summary>
        private Hashtable mKeyFormDictionary;
        /// <summary>
        /// Keyed by HostKeys, with values of two runtime types, Keys or ControlKeyCode, and
        /// ConvertTo branches on that type. Every Keys value stored here must also be a key of
        /// mKeyFormDictionary, otherwise the second conversion step throws.
        /// </summary>
        private Hashtable mHostKeysDictionary;

        public Reflection2007DotNetHostKeysConverter()
        {
            // Hashtable.Add throws ArgumentException on a repeated key, so each Keys or HostKeys
            // value may appear only once per table, although several keys may share the same
            // value.
            mKeyFormDictionary = new Hashtable();
            mHostKeysDictionary = new Hashtable();

            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Down, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.CursorDown);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Left, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.CursorLeft);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Right, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.CursorRight);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Up, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.CursorUp);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Delete, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Delete);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.End, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.End);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Enter, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Enter);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Home, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Home);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Insert, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Insert);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.PageDown, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.NextScreen);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.PageUp, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.PreviousScreen);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Tab, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Tab);
            // Escape and Ctrl+R both map to Clear, so either key produces the same code.
            mKeyFormDictionary.Add((System.Windows.Forms.Keys)System.Windows.Forms.Keys.Escape, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Clear);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F1, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F1);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F2, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F2);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F3, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F3);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F4, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F4);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F5, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F5);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F6, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F6);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F7, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F7);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F8, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F8);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F9, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F9);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F10, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F10);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F11, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F11);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F12, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F12);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F13, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F13);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F14, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F14);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F15, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F15);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F16, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F16);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F17, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F17);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F18, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F18);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F19, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F19);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F20, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F20);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F21, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F21);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F22, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F22);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F23, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F23);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.F24, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.F24);
            // Shift+Tab is the OR of the Tab and Shift flags and is a separate entry from plain
            // Tab, which still maps to Tab.
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Tab | System.Windows.Forms.Keys.Shift, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.BackTab);
            mKeyFormDictionary.Add((System.Windows.Forms.Keys)(System.Windows.Forms.Keys.R | System.Windows.Forms.Keys.Control), Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Clear);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Attn, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Attention);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Back, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Backspace);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Clear, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.EraseInput);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Select, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.CursorSelect);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.EraseEof, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.EraseEOF);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Help, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Help);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.Print, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Print);
            mKeyFormDictionary.Add(System.Windows.Forms.Keys.LineFeed, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.NewLine);

            //HOST KEYS


            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.ATTENTION, System.Windows.Forms.Keys.Attn);
            // Entries holding a Keys value are resolved through mKeyFormDictionary at conversion
            // time, e.g. BACKSPACE goes to Keys.Back and then to ControlKeyCode.Backspace.
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.BACKSPACE, System.Windows.Forms.Keys.Back);
            // CLEAR, ERASEFIELD, DUP, FIELDEXIT, RESET, SYSREQ and PA1 to PA3 store a
            // ControlKeyCode directly and skip the Keys table, since they have no Keys counterpart
            // in the first table.
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.CLEAR, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Clear);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.DOWN, System.Windows.Forms.Keys.Down);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.LEFT, System.Windows.Forms.Keys.Left);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.RIGHT, System.Windows.Forms.Keys.Right);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.UP, System.Windows.Forms.Keys.Up);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.DELETE, System.Windows.Forms.Keys.Delete);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.END, System.Windows.Forms.Keys.End);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.ENTER, System.Windows.Forms.Keys.Enter);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.ERASEEOF, System.Windows.Forms.Keys.EraseEof);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.ERASEFIELD, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.EraseField);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.DUP, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Dup);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.FIELDEXIT, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.FieldExit);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.HELP, System.Windows.Forms.Keys.Help);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.HOME, System.Windows.Forms.Keys.Home);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.INSERT, System.Windows.Forms.Keys.Insert);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.LOCALPRINT, System.Windows.Forms.Keys.Print);
            // Stored as Tab|Shift so the Keys lookup hits the Shift+Tab entry and yields BackTab.
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.BACKTAB, System.Windows.Forms.Keys.Tab | System.Windows.Forms.Keys.Shift);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.NEWLINE, System.Windows.Forms.Keys.LineFeed);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.PAGEUP, System.Windows.Forms.Keys.PageUp);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.PAGEDOWN, System.Windows.Forms.Keys.PageDown);
            // LOCALPRINT and PRINT both reach ControlKeyCode.Print through Keys.Print.
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.PRINT, System.Windows.Forms.Keys.Print);
            // ESCAPE reaches Clear through Keys.Escape, the same result CLEAR gets directly.
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.ESCAPE, System.Windows.Forms.Keys.Escape);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.SHIFT, System.Windows.Forms.Keys.Shift);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.RESET, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.Reset);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.TAB, System.Windows.Forms.Keys.Tab);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.SYSREQ, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.SysReq);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.PA1, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.PA1);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.PA2, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.PA2);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.PA3, Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode.PA3);
            // F1 to F24 go through the matching Keys function keys, which the first table maps one
            // to one onto ControlKeyCode F1 to F24.
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F1, System.Windows.Forms.Keys.F1);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F2, System.Windows.Forms.Keys.F2);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F3, System.Windows.Forms.Keys.F3);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F4, System.Windows.Forms.Keys.F4);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F5, System.Windows.Forms.Keys.F5);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F6, System.Windows.Forms.Keys.F6);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F7, System.Windows.Forms.Keys.F7);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F8, System.Windows.Forms.Keys.F8);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F9, System.Windows.Forms.Keys.F9);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F10, System.Windows.Forms.Keys.F10);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F11, System.Windows.Forms.Keys.F11);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F12, System.Windows.Forms.Keys.F12);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F13, System.Windows.Forms.Keys.F13);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F14, System.Windows.Forms.Keys.F14);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F15, System.Windows.Forms.Keys.F15);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F16, System.Windows.Forms.Keys.F16);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F17, System.Windows.Forms.Keys.F17);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F18, System.Windows.Forms.Keys.F18);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F19, System.Windows.Forms.Keys.F19);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F20, System.Windows.Forms.Keys.F20);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F21, System.Windows.Forms.Keys.F21);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F22, System.Windows.Forms.Keys.F22);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F23, System.Windows.Forms.Keys.F23);
            mHostKeysDictionary.Add(RaltaRix.Adapters.Text.Utilities.HostKeys.F24, System.Windows.Forms.Keys.F24);
        }


        /// <summary>
        /// Any destination other than ControlKeyCode is decided by the base TypeConverter, which
        /// reports true for string.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
        {
            if (destinationType == typeof(Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode))
                return true;
            return base.CanConvertTo (context, destinationType);
        }

        /// <summary>
        /// Returns a boxed ControlKeyCode or throws; context and culture are only passed on to the
        /// recursive call and to the base converter.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext? context, CultureInfo culture, object value, Type? destinationType)
        {
            // Stays 0 and is returned when CanConvertTo is false or when a HostKeys value has no
            // entry in mHostKeysDictionary; neither case throws.
            Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode hostKey = 0;
            if (CanConvertTo(context, destinationType))
            {
                // The branch is chosen by the runtime type of value, not by destinationType, so
                // once CanConvertTo passes, a HostKeys or Keys input always goes through the
                // tables.
                if (value is RaltaRix.Adapters.Text.Utilities.HostKeys)
                {
                    RaltaRix.Adapters.Text.Utilities.HostKeys hostKeyValue = (RaltaRix.Adapters.Text.Utilities.HostKeys)value;
                    if (mHostKeysDictionary.Contains(hostKeyValue))
                    {
						if(mHostKeysDictionary[hostKeyValue] is System.Windows.Forms.Keys) {
                        // Second step: the Keys value is boxed and passed back into ConvertTo with
                        // ControlKeyCode as the destination, so it passes CanConvertTo and takes
                        // the Keys branch. For example, PAGEDOWN becomes Keys.PageDown and then
                        // NextScreen; a Keys value missing from mKeyFormDictionary throws there.
                        hostKey = (Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode)ConvertTo(context, culture, (System.Windows.Forms.Keys)mHostKeysDictionary[hostKeyValue], typeof(Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode));
						}else if(mHostKeysDictionary[hostKeyValue] is Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode) {
							// Direct entries are unboxed as they are, e.g. PA1 gives
							// ControlKeyCode.PA1.
							hostKey = (Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode)mHostKeysDictionary[hostKeyValue];
						}else
						{
							// Reached only when a table value is neither Keys nor ControlKeyCode;
							// the message names the input value and the requested type.
							throw new Torrovio.Exceptions.BaseApplicationException(string.Format("Could not convert {0} to type {1}", value, destinationType));
						}
                    }
                }
                else if (value is System.Windows.Forms.Keys)
                {
                    System.Windows.Forms.Keys keyValue = (System.Windows.Forms.Keys)value;
                    // Unlike an unmapped HostKeys, which falls through to 0, a Keys value with no
                    // entry (such as Keys.A) throws.
                    if (mKeyFormDictionary.Contains(keyValue))
                    {
                        hostKey = (Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode)mKeyFormDictionary[keyValue];
                    }
                    else 
                    {
                        throw new Torrovio.Exceptions.BaseApplicationException(string.Format("Could not convert {0} to type {1}", value, destinationType));
                    }
                }
                else
                {
                    // Any other input goes to the base TypeConverter, and its result is unboxed as
                    // ControlKeyCode, so this cast succeeds only when the base returns that type.
                    hostKey = (Attachmate.Reflection.Emulation.IbmHosts.ControlKeyCode)base.ConvertTo(context, culture, value, destinationType);
                }
            }

            // Boxed on return, because the method's declared result type is object.
            return hostKey;
        }
    }
}
