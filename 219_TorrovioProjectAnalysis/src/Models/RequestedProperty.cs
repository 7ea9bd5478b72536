/*
 * Names a property on an owner type through its full type name, property name and expected type,
 * and holds no value of its own.
 */
using System;

namespace Torrovio.ProjectAnalysis.Models
{
	/// <summary>
	/// Represents a request for a property on an instance.  The instance will be resolved later and the value set back.
	/// </summary>
	public class RequestedProperty
	{
		/// <summary>
		/// Gets or sets the full type name of the requested owner.
		/// </summary>
		/// <value>The owner full type.</value>
		public string OwnerFullTypeName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the name of the requested property.
		/// </summary>
		/// <value>The name of the property.</value>
		public string PropertyName
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the requested property type.
		/// </summary>
		/// <value>The type of the property.</value>
		public Type PropertyType
		{
			// Held as a System.Type, while the owner is held only as a full type-name string.
			get;
			set;
		}
	}
}
