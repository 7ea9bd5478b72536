/*
 * Keeps a Font in a connectable variable. It offers an equality test against another Font and a
 * ToString that returns only the font's name, both read under mValueLock.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.Controls.Variables
{
    [
    ToolboxBitmap(typeof(FontVariable), "ConnectableVariable.ico"),
    ToolboxItem(false),
    ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require),
    DesignName("Font"),
    DefaultConnectableMember(nameof(Value), System.Reflection.MemberTypes.Property),
    StartingMember(nameof(Value), System.Reflection.MemberTypes.Property),
    Scope(ConnectableScope.Local),
    Browsable(false)
    ]
    public class FontVariable : BaseVariable<Font>
    {
        public bool Equals(Font font)
        {
            // A null argument throws ArgumentNullException, while a null stored font makes the
            // method return false.
            if (font == null)
            {
                throw new ArgumentNullException("font");
            }

            lock (mValueLock)
            {
                if (mValue == null)
                {
                    return false;
                }

                // Font.Equals compares the font's properties, including family, size, style and
                // unit, so a separately created font with the same settings matches.
                return mValue.Equals(font);
            }
        }

        public override string ToString()
        {
            lock (mValueLock)
            {
                if (mValue == null)
                {
                    return String.Empty;
                }

                // Returns only the family name and leaves out size and style. A null font gives an
                // empty string.
                return mValue.Name;
            }
        }
    }
}
