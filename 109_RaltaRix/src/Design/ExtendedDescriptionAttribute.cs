/*
 * Description attribute, usable on any target, that also carries a display Name; the description
 * text goes to the base DescriptionAttribute and the name is kept here.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Design
{
	/// <summary>
	/// Extended version of <see cref="System.ComponentModel.DescriptionAttribute"/> that 
	/// also can have a Name value
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class ExtendedDescriptionAttribute : DescriptionAttribute
	{
		/// <summary>
		/// Initialize a new instance of <see cref="ExtendedDescriptionAttribute"/>.
		/// </summary>
		public ExtendedDescriptionAttribute(string name, string description) : base(description)
		{
			Name = name;
		}
		
		/// <summary>
		/// Initialize a new instance of <see cref="ExtendedDescriptionAttribute"/>.
		/// </summary>
		public ExtendedDescriptionAttribute () : base (string.Empty) 
		{
			// The parameterless form sets both name and description to empty strings rather than
			// null, so readers can use them without null checks.
			Name = string.Empty;
		}

		/// <summary>
		/// The name to display.
		/// </summary>
		public string Name { get; private set; }
	}
}
