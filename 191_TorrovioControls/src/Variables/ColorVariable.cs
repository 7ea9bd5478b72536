/*
 * A Color variable whose methods either build a new Color, store it through Value and return it,
 * or query the stored color. Every method takes mValueLock, so storing Value and reading mValue
 * back happen under one hold of the lock.
 */
using RaltaRix.Design;
using System;
using System.ComponentModel;
using System.Drawing;

namespace Torrovio.Controls.Variables
{

    [ToolboxBitmap(typeof(ColorVariable), "ConnectableVariable.ico")]
    [ToolboxItem(false)]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [DesignName("Color")]
    [DefaultConnectableMember("Value", System.Reflection.MemberTypes.Property)]
    [StartingMember("Value", System.Reflection.MemberTypes.Property)]
    [Scope(ConnectableScope.Local)]
    [Browsable(false)]
    public class ColorVariable : BaseVariable<Color>
    {
        /// <summary>
        /// The single int is packed ARGB, with alpha in the high byte followed by red, green and
        /// blue.
        /// </summary>
        public Color FromArgb(int value)
        {
            lock (this.mValueLock)
            {
                base.Value = Color.FromArgb(value);
                return this.mValue;
            }
        }

        public Color FromArgb(int alpha, Color value)
        {
            lock (this.mValueLock)
            {
                base.Value = Color.FromArgb(alpha, value);
                return this.mValue;
            }
        }

        /// <summary>
        /// Alpha is set to 255. Any component outside 0 to 255 makes Color.FromArgb throw before
        /// Value changes.
        /// </summary>
        public Color FromArgb(int red, int green, int blue)
        {
            lock (this.mValueLock)
            {
                base.Value = Color.FromArgb(red, green, blue);
                return this.mValue;
            }
        }

        public Color FromArgb(int alpha, int red, int green, int blue)
        {
            lock (this.mValueLock)
            {
                base.Value = Color.FromArgb(alpha, red, green, blue);
                return this.mValue;
            }
        }

        public Color FromKnownColor(KnownColor value)
        {
            lock (this.mValueLock)
            {
                base.Value = Color.FromKnownColor(value);
                return this.mValue;
            }
        }

        public Color FromName(string value)
        {
            lock (this.mValueLock)
            {
                // An unknown name does not throw, but its IsKnownColor is false. Only known names
                // replace the value, so "Red" sets it, while an unrecognised name returns the
                // current color unchanged.
                var namedColor = Color.FromName(value);
                if (namedColor.IsKnownColor)
                {
                    base.Value = namedColor;
                }
                return this.mValue;
            }
        }

        /// <summary>
        /// The float results from Color are widened to double.
        /// </summary>
        public double GetBrightness()
        {
            lock (this.mValueLock)
            {
                return this.mValue.GetBrightness();
            }
        }

        public double GetHue()
        {
            lock (this.mValueLock)
            {
                return this.mValue.GetHue();
            }
        }

        public double GetSaturation()
        {
            lock (this.mValueLock)
            {
                return this.mValue.GetSaturation();
            }
        }

        public int ToArgb()
        {
            lock (this.mValueLock)
            {
                return this.mValue.ToArgb();
            }
        }

        /// <summary>
        /// Returns 0 for a color built from ARGB values, even one whose ARGB equals a known color.
        /// </summary>
        public KnownColor ToKnownColor()
        {
            lock (this.mValueLock)
            {
                return this.mValue.ToKnownColor();
            }
        }

        /// <summary>
        /// Color.Equals also compares name and known-color state. So a red built with FromArgb(255,
        /// 0, 0) is not equal to Color.Red.
        /// </summary>
        public bool Equals(Color value)
        {
            lock (this.mValueLock)
            {
                return this.mValue.Equals(value);
            }
        }

        public override string ToString()
        {
            lock (this.mValueLock)
            {
                // Name gives the known name, such as "Red", or the ARGB value in hexadecimal for
                // colors built from components.
                return this.mValue.Name;
            }
        }
    }
}
