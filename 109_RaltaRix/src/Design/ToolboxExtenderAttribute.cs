/*
 * Marks a class with one Extender flag, fixed at construction. Subclasses inherit it, and a class
 * may carry it at most once.
 */
using System;

 

namespace RaltaRix.Design{
	/// <summary>
	/// Used instead of the EditorCategoryAttribute class for performance reasons. 
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited=true, AllowMultiple=false)]
	public class ToolboxExtenderAttribute : Attribute	{

		public readonly bool Extender;
		
		public ToolboxExtenderAttribute(bool extender){
			Extender = extender;
		}
	
	}
}
