/*
 * Carries one flag, DefaultToCloneable, set in the constructor and read-only after. With no
 * AttributeUsage it may be applied anywhere.
 */
using System;

namespace RaltaRix.Design
{
	public class DefaultCloneableAttribute : Attribute
	{
		private bool mDefaultToCloneable;
		public DefaultCloneableAttribute(bool defaultToCloneable)
		{
			mDefaultToCloneable = defaultToCloneable;
		}

		public bool DefaultToCloneable
		{
			get { return mDefaultToCloneable; }
		}
	}
}
