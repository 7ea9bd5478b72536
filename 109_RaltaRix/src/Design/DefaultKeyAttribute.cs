/*
 * Class-level attribute that names a single default key through Name. Only one is allowed per
 * class, and the name is stored unchecked.
 */
using System;

namespace RaltaRix.Design
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple=false)]
	public class DefaultKeyAttribute : Attribute
	{
		private string mName;
		public DefaultKeyAttribute(string name)
		{
			mName=name;
		}

		public string Name
		{	
			get
			{	return mName;	}
		}
	}
}
