/*
 * Holds an inclusive range for how many cells a table cell should span, plus a flag that says
 * whether the matcher checks the range at all. The three-argument constructor and both setters
 * clamp negative values to 0 and reject a minimum above the maximum, so minimum ≤ maximum holds
 * after any constructor or successful set. The parameterless constructor gives an enabled 0–0
 * range. The attached converter turns it into editable text, and ToJavascript writes it as JSON.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web
{
    [TypeConverter(typeof(TableSchemaCellSpanMatchSettingsConverter))]
	public class TableSchemaCellSpanMatchSettings : ICloneable
	{
		#region member vars
		private int mMinimum;
		private int mMaximum;
		private bool mEnabled;
		#endregion
		
		#region constructors
		public TableSchemaCellSpanMatchSettings()
		{
			mEnabled = true;
		}
		
		public TableSchemaCellSpanMatchSettings(int minimum, int maximum, bool enabled)
		{
			// Example: (-2, 3, true) becomes 0–3, while (5, 2, true) throws.
			mMinimum = Math.Max(0, minimum);
			mMaximum = Math.Max(0, maximum);
			if(mMinimum > mMaximum)
			{
				throw new ArgumentOutOfRangeException("Minimum cannot be greater than the Maximum setting.");	
			}
			mEnabled = enabled;
		}

		#endregion
		
		#region properties
        [Description("Specifies the minimum number of cells that this cell spans.")]
        public int Minimum
		{
			[DebuggerStepThrough]
			get
			{
				return mMinimum;
			}
			[DebuggerStepThrough]
			set
			{
				// Clamped before the comparison, so -1 is stored as 0. Because the maximum starts
				// at 0, widening a range means setting Maximum first: from 0–0, setting Minimum to
				// 2 throws, but Maximum 5 and then Minimum 2 works.
				value = Math.Max(0, value);
				if (value > mMaximum)
				{
                    throw new ArgumentOutOfRangeException("Minimum", "Minimum cannot be greater than the Maximum setting.");	
				}
				mMinimum = value;
			}
		}
		
		[Description("Specifies the maximum number of cells that this cell spans.")]
        public int Maximum
		{
			[DebuggerStepThrough]
			get
			{
				return mMaximum;
			}
			[DebuggerStepThrough]
			set
			{
				value = Math.Max(0, value);
				if (value < mMinimum)
				{
                    throw new ArgumentOutOfRangeException("Maximum", "Maximum cannot be less than the Minimum setting.");	
				}				
				mMaximum = value;
			}
		}
		
		[Description("Specifies whether the minimum and maximum span settings are used during matching.")]
        [DefaultValue(true)]
        public bool Enabled
		{
			get
			{
				return mEnabled;
			}
			set
			{
				mEnabled = value;
			}
		}
		#endregion
		
		#region public methods
		public object Clone()
		{
			// A shallow copy is complete here because every field is a value type.
			return MemberwiseClone();
		}

        public string ToJavascript()
        {
            const string SPAN_SCHEMA_FORMAT = "{{\"enabled\":{0},\"minimum\":{1},\"maximum\":{2}}}";
            // Example: an enabled 1–3 range gives {"enabled":true,"minimum":1,"maximum":3}.
            return string.Format(SPAN_SCHEMA_FORMAT, Enabled.ToString().ToLower(), Minimum, Maximum);
        }
		#endregion 
	}
}
