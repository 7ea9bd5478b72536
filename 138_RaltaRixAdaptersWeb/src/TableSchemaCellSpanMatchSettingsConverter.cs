/*
 * Lets property grids show a span range as one line of text and expand it into Enabled, Minimum
 * and Maximum, in that order. ConvertTo writes "N" when minimum equals maximum and "min, max"
 * otherwise. A disabled range is wrapped as "Disabled (…)", and a disabled 0–0 range is just
 * "Disabled". ConvertFrom reads these forms back leniently: parentheses anywhere are dropped and
 * unreadable numbers become 0, but more than two numbers throw.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web
{
	public class TableSchemaCellSpanMatchSettingsConverter : ExpandableObjectConverter
    {
        #region static members
        private static readonly string[] PROPERTY_ORDER = new string[] {"Enabled", "Minimum", "Maximum"};
        
        private const string MIN_MAX_SEPERATOR = ",";
        private const string DISABLED_STRING = "Disabled";
        private const string MIN_MAX_START_DELIMITER = "(";
        private const string MIN_MAX_END_DELIMITER = ")";
        #endregion

		#region TypeConvertor overrides
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
            return sourceType == typeof (string) || base.CanConvertFrom(context, sourceType);
		}

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string settingString = value as string;
            
			if (settingString == null)
			{
				// Anything other than a string goes to the base conversion.
				return base.ConvertFrom(context, culture, value);
			}
            settingString = settingString.Trim();
            if (settingString.Length == 0)
            {
                // Blank text gives a disabled 0–0 range, which ConvertTo shows as "Disabled".
                return new TableSchemaCellSpanMatchSettings(0, 0, false);
            }
            // The test is a case-sensitive substring search. The word is then removed so only the
            // numbers are left.
            bool enabled = !settingString.Contains(DISABLED_STRING);
            if(!enabled)
            {
                settingString = settingString.Replace(DISABLED_STRING, string.Empty);
            }

            settingString = settingString.Replace(MIN_MAX_START_DELIMITER, string.Empty);
            settingString = settingString.Replace(MIN_MAX_END_DELIMITER, string.Empty);
            // Example: "Disabled (2, 4)" becomes " 2, 4", then the parts " 2" and " 4".
            // RemoveEmptyEntries drops empty pieces, such as the one after a trailing comma.
            var minMaxText = settingString.Split(new string[] { MIN_MAX_SEPERATOR }, StringSplitOptions.RemoveEmptyEntries);
            int[] nums = new int[minMaxText.Length];
            for (int index = 0; index < nums.Length; index++)
            {
                int parsedNum;
                // The return value is ignored; a failed parse leaves 0, so "x, 3" reads as 0–3.
                // Surrounding spaces are accepted by int parsing.
                int.TryParse(minMaxText[index], out parsedNum);
                nums[index] = parsedNum;
            }
            if (nums.Length == 0)
            {
                return new TableSchemaCellSpanMatchSettings(0, 0, enabled);
            }
            else if (nums.Length == 1)
            {
                // A single number fixes both ends: "3" gives 3–3.
                return new TableSchemaCellSpanMatchSettings(nums[0], nums[0], enabled);
            }
            else if (nums.Length == 2)
            {
                // Reversed numbers such as "5, 2" make the constructor throw; negative numbers are
                // clamped to 0.
                return new TableSchemaCellSpanMatchSettings(nums[0], nums[1], enabled);
            }
            else
            {
                // Three or more numbers are rejected, and the message repeats the original text.
                throw new ArgumentException("TextParseFailedFormat : " + (value != null ? value.ToString() : null));    
            }
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value,
                                                      Type destinationType)
       {
			if (destinationType == null)
			{
				throw new ArgumentNullException("destinationType");
			}
			
            // A null value falls through to the base conversion; a value of another type makes
            // this cast throw.
            TableSchemaCellSpanMatchSettings settings = (TableSchemaCellSpanMatchSettings) value;
            if (settings != null && destinationType == typeof(string))
            {
                string minMaxString;
                // Example: enabled 2–2 shows "2" and enabled 1–3 shows "1, 3". Disabled 1–3 shows
                // "Disabled (1, 3)", which ConvertFrom reads back as the same settings.
                if (settings.Maximum == settings.Minimum)
                {
                    minMaxString = settings.Minimum.ToString();
                }
                else
                {
                    minMaxString = settings.Minimum.ToString() + MIN_MAX_SEPERATOR + " " + settings.Maximum.ToString();
                }
                if (settings.Enabled)
                {
                	return minMaxString;
                }
                // A disabled 0–0 range is shown as just "Disabled", which ConvertFrom also turns
                // back into disabled 0–0.
                if(settings.Maximum == settings.Minimum && settings.Maximum == 0)
                {
                    return DISABLED_STRING;
                }
                return DISABLED_STRING + " " + MIN_MAX_START_DELIMITER + minMaxString + MIN_MAX_END_DELIMITER;
            }
            return base.ConvertTo(context, culture, value, destinationType);
		}

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value,
                                                                   Attribute[] attributes)
        {
            // Sorting by the name array fixes the grid order. The properties come from the type,
            // not from the instance given.
            return TypeDescriptor.GetProperties(typeof(TableSchemaCellSpanMatchSettings), attributes).Sort(PROPERTY_ORDER);
        }

        #endregion
    }
}
