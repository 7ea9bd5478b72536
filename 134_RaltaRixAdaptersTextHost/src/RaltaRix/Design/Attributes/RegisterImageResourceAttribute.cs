using System;

namespace RaltaRix.Design.Attributes
{
	/// <summary>
	/// Names the embedded image resource the designer shows for the marked component.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class RegisterImageResourceAttribute : Attribute
	{
		public RegisterImageResourceAttribute(string resourceName)
		{
			ResourceName = resourceName;
		}

		public string ResourceName { get; }
	}
}
