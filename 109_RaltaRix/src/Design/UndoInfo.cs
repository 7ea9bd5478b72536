/*
 * Records one undo entry, the changed object, the property involved and the kind of undo, with a
 * readable one-line summary.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Design
{
	/// <summary>
	/// Structure to store the undo information
	/// </summary>
	public class UndoInfo
	{
		/// <summary>
		/// Initialize a new instance of <see cref="UndoInfo"/>.
		/// </summary>
		public UndoInfo(object obj, PropertyDescriptor prop, UndoType undoType)
		{
			Object = obj;
			PropertyDescriptor = prop;
			UndoType = undoType;
		}
	
		public object Object { get; private set;}
		public PropertyDescriptor PropertyDescriptor { get; private set;}
		public UndoType UndoType { get; private set;}

		public override string ToString()
		{
			string result = String.Empty;
			// A non-component object leaves the component part empty; for a component the site
			// name is read, so the component must be sited here.
			if (Object is IComponent )
			{
				result = ((IComponent) Object).Site.Name;
			}

			string propName = string.Empty;
			// A null descriptor gives an empty property name; a component sited as "button1" with
			// property Text yields "Comp: 'button1': Property: 'Text'" after the undo type.
			if (PropertyDescriptor != null)
			{
				propName = PropertyDescriptor.Name;
			}

			return String.Format ("UndoType: '{0}' Comp: '{1}': Property: '{2}'", UndoType, result, propName);
		}
	}
}
