/*
 * Single-use class attribute carrying a step-into restriction flag; the only constructor always
 * overwrites the field's true initial value.
 */
using System;

namespace RaltaRix.Automation.Debugging
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class RestrictStepIntoAttribute : Attribute
	{
		private bool mRestrict = true;

		public RestrictStepIntoAttribute(bool restrict)
		{
			this.mRestrict = restrict;
		}

		public bool Restrict { get { return this.mRestrict; } }
	}
}
