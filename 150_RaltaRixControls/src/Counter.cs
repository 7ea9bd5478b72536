/*
 * Holds an integer that steps can set, raise or lower by a given step; every change returns the
 * new value.
 */
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Design;

namespace RaltaRix.Controls
{
	[ToolboxBitmap(typeof(Counter), "Counter.bmp")]
    [RaltaRix.Design.Scope(RaltaRix.Design.ConnectableScope.Global)]
    [System.ComponentModel.ToolboxItemFilter("RaltaRix.Automation.Automator", System.ComponentModel.ToolboxItemFilterType.Require)]
    public class Counter : System.ComponentModel.Component
	{
		#region private member(s)
		private int mValue;
		#endregion private member(s)
		
		public int Value
		{
			get{return mValue;}
			set{mValue=value;}
		}

		public Counter()
		{
		}

		public int Increment(int step)
		{
			// Returns the updated value; a negative step lowers it, for example Value 5 with step
			// -2 gives 3.
			return mValue += step;
		}

		public int Decrement(int step)
		{
			return mValue -= step;
		}

		public int Increment()
		{
			return Increment(1);
		}

		public int Decrement()
		{
			return Decrement(1);
		}
	}
}
