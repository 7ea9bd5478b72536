/*
 * Lets a property declared as object report another type. GetPropertyType looks for this
 * attribute, including inherited ones, and returns its Type in place of the declared property
 * type.
 */
using System;
using System.Reflection;
using Torrovio.Exceptions;

namespace RaltaRix.Design
{
	[AttributeUsage(AttributeTargets.Property,
	Inherited = true, AllowMultiple = false)]
	public class BehaveAsTypeAttribute : Attribute
	{
		private Type mType;
		public BehaveAsTypeAttribute(Type type)
		{
			mType = type;
		}

		public Type Type
		{
			get { return mType; }
		}

		public static Type GetPropertyType(PropertyInfo propInfo)
		{
			if (propInfo == null)
				throw new ArgumentNullException("propInfo");

			BehaveAsTypeAttribute behaveAsAttrib =
				Attribute.GetCustomAttribute(propInfo,
				typeof(BehaveAsTypeAttribute), true) as BehaveAsTypeAttribute;

			// With no attribute the declared type is returned unchanged, so callers can use this
			// for every property.
			if (behaveAsAttrib == null)
				return propInfo.PropertyType;

			// The override is accepted only on object-typed properties. For example, a string
			// property carrying the attribute throws here rather than reporting a different type.
			if (propInfo.PropertyType != typeof(object))
				throw new BaseApplicationException("BehaveAsType attribute can only be applied to " +
				"properties of type 'System.Object'.  Property Name: " + propInfo.Name);

			return behaveAsAttrib.Type;
		}
	} //class
} //ns
