/*
 * Marks a class with an IsVisible flag that is set once, at construction.
 */
using System;

namespace RaltaRix.Design{

	[AttributeUsage(AttributeTargets.Class)]
	public class TrayVisibilityAttribute : Attribute
	{
		
		public bool IsVisible { get; }
		
		public TrayVisibilityAttribute(bool isVisible){
			IsVisible = isVisible;
		}
	}
}
