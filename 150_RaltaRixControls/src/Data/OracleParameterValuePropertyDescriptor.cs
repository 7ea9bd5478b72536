/*
 * Forwards every read, write, reset and serialization query to the original Value descriptor, and
 * changes only the attributes a designer sees.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace RaltaRix.Controls.Data
{
	/// PropertyDescriptor for OracleParameter's Value property to make it editable
	internal class OracleParameterValuePropertyDescriptor : PropertyDescriptor
	{
		/// <summary>
		/// The original Value descriptor; all behaviour below is delegated to it.
		/// </summary>
		private readonly PropertyDescriptor mBaseDescriptor;

		public OracleParameterValuePropertyDescriptor(PropertyDescriptor baseDescriptor)
				: base(baseDescriptor)
		{
			mBaseDescriptor = baseDescriptor;
		}

		public override Type ComponentType => mBaseDescriptor.ComponentType;

		/// <summary>
		/// The read-only answer is the wrapped descriptor's; editing comes from the converter added
		/// in FillAttributes, not from a change here.
		/// </summary>
		public override bool IsReadOnly => mBaseDescriptor.IsReadOnly;

		public override Type PropertyType => mBaseDescriptor.PropertyType;

		public override bool CanResetValue(object component)
		{
			return mBaseDescriptor.CanResetValue(component);
		}

		public override object GetValue(object component)
		{
			return mBaseDescriptor.GetValue(component);
		}

		public override void ResetValue(object component)
		{
			mBaseDescriptor.ResetValue(component);
		}

		public override void SetValue(object component, object value)
		{
			// The value reaches the parameter unchanged; with the string converter in place, an
			// edit made in a designer arrives as text.
			mBaseDescriptor.SetValue(component, value);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return mBaseDescriptor.ShouldSerializeValue(component);
		}

		/// Override attributes. 
		/// A string converter lets the value be edited as text, and all properties are refreshed when it changes
		protected override void FillAttributes(IList attributeList)
		{
			// The added attributes come after the inherited ones. When a descriptor's attributes
			// are collected, the later attribute of a given type is kept, so this converter
			// replaces any converter the original property declared.
			base.FillAttributes(attributeList);
			attributeList.Add(new TypeConverterAttribute(typeof(StringConverter)));
			attributeList.Add(new RefreshPropertiesAttribute(RefreshProperties.All));
		}
	}
}
