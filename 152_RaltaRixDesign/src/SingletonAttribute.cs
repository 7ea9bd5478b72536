using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Tells whether a design component may hold only one instance of the type.
	/// </summary>
	public class SingletonAttribute : Attribute
	{
		public SingletonAttribute(bool isSingleton)
		{
			IsSingleton = isSingleton;
		}

		public bool IsSingleton { get; }
	}
}
