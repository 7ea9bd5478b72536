/*
 * Names an IDesignWindowPane type for a designer window to load on demand. Subclasses inherit it,
 * and only one is allowed per class.
 */
#region Using Clauses
using System;
#endregion //Using Clauses

namespace RaltaRix.Design
{
	#region DesignerWindowPaneAttribute Class
	/// <summary>
	/// Instructs the DesignerWindow class to load and initialize 
	/// the given DesignWindowPane type on demand.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class DesignerWindowPaneAttribute : System.Attribute
	{
		/// <summary>
		/// An IDesignWindowPane implementing type name for loading and intialization.
		/// </summary>
		public readonly string DesignWindowPaneType;
		/// <summary>
		/// Initializes the attribute instance.
		/// </summary>
		/// <param name="designWindowPaneType">A type name for an IDesignWindowPane implementing class.</param>
		public DesignerWindowPaneAttribute(string designWindowPaneType)
		{
			// Nothing is validated, so the name may be null or empty; the attribute only stores
			// the string and neither loads nor checks the type.
			DesignWindowPaneType = designWindowPaneType;
		}
	}
	#endregion //DesignerWindowPaneAttribute Class
}
