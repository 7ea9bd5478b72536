using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Describes a <see cref="PropertyInfo"/> of a component (a dynamic one, say) to a property grid.
	/// </summary>
	public class PropertyInfoDescriptor : PropertyDescriptor
	{
		private readonly object mComponent;
		private readonly PropertyInfo mPropertyInfo;

		public PropertyInfoDescriptor(object component, PropertyInfo propertyInfo)
			: this(component, propertyInfo, propertyInfo.GetCustomAttributes(true).OfType<Attribute>().ToArray())
		{
		}

		public PropertyInfoDescriptor(object component, PropertyInfo propertyInfo, Attribute[] attributes)
			: base(propertyInfo.Name, attributes)
		{
			mComponent = component;
			mPropertyInfo = propertyInfo;
		}

		public override Type ComponentType
		{
			get { return mComponent.GetType(); }
		}

		public override bool IsReadOnly
		{
			get { return !mPropertyInfo.CanWrite; }
		}

		public override Type PropertyType
		{
			get { return mPropertyInfo.PropertyType; }
		}

		public override bool CanResetValue(object component)
		{
			return false;
		}

		public override object GetValue(object component)
		{
			return mPropertyInfo.GetValue(component ?? mComponent, null);
		}

		public override void ResetValue(object component)
		{
		}

		public override void SetValue(object component, object value)
		{
			object target = component ?? mComponent;
			mPropertyInfo.SetValue(target, value, null);
			OnValueChanged(target, EventArgs.Empty);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return false;
		}
	}
}
