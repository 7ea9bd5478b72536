/*
 * Exposes TimeSpan's static factories, instance properties, comparison and arithmetic as public
 * instance methods on a component that is filtered to the Automator toolbox. Every method is a
 * one-line pass-through with no state of its own, so its results and exceptions are exactly those
 * of System.TimeSpan. The container field, the two constructors and Dispose exist only so that a
 * designer container can host the component and dispose it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Serialization;
using RaltaRix.Properties;
using RaltaRix.Reflection;
using RaltaRix.Diagnostics;

namespace RaltaRix.Controls
{
	[ToolboxBitmap(typeof(TimeSpanUtil), "StringUtils.bmp"), ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
	[DefaultConnectableMember("Value", System.Reflection.MemberTypes.Property), StartingMember("Value", System.Reflection.MemberTypes.Property)]
	public class TimeSpanUtil : System.ComponentModel.Component
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public TimeSpan Zero() { return TimeSpan.Zero; }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public int Days(TimeSpan Value) { return Value.Days; }
		/// <summary>
		/// Returns only the whole-hours part, from -23 to 23, not the running total. For 1 day 2 h
		/// 30 min this gives 2, while TotalHours gives 26.5.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public int Hours(TimeSpan Value) { return Value.Hours; }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public int Milliseconds(TimeSpan Value) { return Value.Milliseconds; }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public int Minutes(TimeSpan Value) { return Value.Minutes; }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public int Seconds(TimeSpan Value) { return Value.Seconds; }
		/// <summary>
		/// One tick is 100 nanoseconds, so one second is 10,000,000 ticks.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public long Ticks(TimeSpan Value) { return Value.Ticks; }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public double TotalDays(TimeSpan Value) { return Value.TotalDays; }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public double TotalHours(TimeSpan Value) { return Value.TotalHours; }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public double TotalMilliseconds(TimeSpan Value) { return Value.TotalMilliseconds; }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public double TotalMinutes(TimeSpan Value) { return Value.TotalMinutes; }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public double TotalSeconds(TimeSpan Value) { return Value.TotalSeconds; }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public TimeSpan Add(TimeSpan Value, TimeSpan Value2) { return Value.Add(Value2); }
		/// <summary>
		/// Returns -1, 0 or 1 when Value is shorter than, equal to or longer than Value2.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public int Compare(TimeSpan Value, TimeSpan Value2) { return TimeSpan.Compare(Value, Value2); }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public bool Equals(TimeSpan Value, TimeSpan Value2) { return Value.Equals(Value2); }
		/// <summary>
		/// Returns false when value2 is null or is anything other than a boxed TimeSpan.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public bool Equals(TimeSpan Value, object value2) { return Value.Equals(value2); }
		/// <summary>
		/// Throws OverflowException when the result falls outside TimeSpan's range or the input is
		/// infinite, and ArgumentException when the input is NaN. The other From methods behave the
		/// same way.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public TimeSpan FromDays(double value) { return TimeSpan.FromDays(value); }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public TimeSpan FromHours(double value) { return TimeSpan.FromHours(value); }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public TimeSpan FromMilliseconds(double value) { return TimeSpan.FromMilliseconds(value); }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public TimeSpan FromMinutes(double value) { return TimeSpan.FromMinutes(value); }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public TimeSpan FromSeconds(double value) { return TimeSpan.FromSeconds(value); }
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public TimeSpan FromTicks(long value) { return TimeSpan.FromTicks(value); }
		/// <summary>
		/// Throws ArgumentNullException for null, FormatException for text it cannot read and
		/// OverflowException for parts out of range. For example, "1.02:30:00" gives 1 day 2 h 30
		/// min.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public TimeSpan Parse(string s) { return TimeSpan.Parse(s); }
		/// <summary>
		/// Like Add, this throws OverflowException when the result leaves TimeSpan's range.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public TimeSpan Subtract(TimeSpan Value, TimeSpan Value2) { return Value.Subtract(Value2); }
		/// <summary>
		/// Uses the constant format [-][d.]hh:mm:ss[.fffffff], so 1 day 2 h 30 min prints as
		/// 1.02:30:00.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.OM_PUBLIC)]
		public string ToString(TimeSpan Value) { return Value.ToString(); }

		#region Component Designer generated code
		
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		/// <summary>
		/// Adding itself to the container means that disposing the container also disposes this
		/// component.
		/// </summary>
		public TimeSpanUtil(System.ComponentModel.IContainer container)
		{
			///
			/// Required for Windows.Forms Class Composition Designer support
			///
			container.Add(this);
			InitializeComponent();
		}

		public TimeSpanUtil()
		{
            InitializeComponent();
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The components container is disposed only on an explicit Dispose, not during
			// finalization.
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
