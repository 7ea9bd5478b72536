/*
 * A bool variable that adds comparison, negation and parsing. Each method reads mValue under the
 * shared lock and writes through Value, so ValueChanged fires.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Design;

namespace Torrovio.Controls.Variables
{
	[ToolboxBitmap(typeof(BooleanVariable), "ConnectableVariable.ico")]
	[ToolboxItem(false)]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    [DesignName("Bool")]
	[DefaultConnectableMember("Value", System.Reflection.MemberTypes.Property)]
	[StartingMember("Value", System.Reflection.MemberTypes.Property)]
	[Scope(ConnectableScope.Local)]
	[Browsable(false)]
	public class BooleanVariable : BaseVariable<bool>
	{
		public CompareResult Compare(bool value)
		{
			lock (this.mValueLock)
			{
				// bool.CompareTo orders false before true, so a stored true compared with false
				// gives Greater.
				int comparison = this.mValue.CompareTo(value);
				if (comparison > 0)
				{
					return CompareResult.Greater;
				}
				if (comparison >= 0)
				{
					return CompareResult.Equals;
				}
				return CompareResult.Less;
			}
		}

		public bool Equals(bool boolValue)
		{
			lock (this.mValueLock)
			{
				return this.mValue == boolValue;
			}
		}

		public bool Not()
		{
			lock (this.mValueLock)
			{
				// The write goes through Value so the change event fires. The lock is held
				// throughout, so the returned value is the one just stored.
				base.Value = !this.mValue;
				return this.mValue;
			}
		}

		public bool TryParse(string input, out bool output)
		{
			// Null or empty input returns false without touching the value. bool.TryParse ignores
			// case and surrounding whitespace, and a failed parse leaves Value unchanged with
			// output false.
			if (string.IsNullOrEmpty(input))
			{
				output = false;
				return false;
			}
			lock (this.mValueLock)
			{
				if (bool.TryParse(input, out output))
				{
					base.Value = output;
					return true;
				}
			}
			return false;
		}
	}
}
