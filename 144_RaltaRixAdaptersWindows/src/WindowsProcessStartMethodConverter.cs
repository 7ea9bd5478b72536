using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

using RaltaRix.Design;
using RaltaRix.Services;

namespace RaltaRix.Adapters.Windows
{
	/// <summary>
	/// Offers only the start methods that the target environment of the project supports: each value names, with its
	/// <see cref="TargetEnvironmentAttribute"/>, the least environment it needs.
	/// </summary>
	public class WindowsProcessStartMethodConverter : EnumConverter
	{
		public WindowsProcessStartMethodConverter() : base(typeof(WindowsProcessStartMethod))
		{
		}

		public WindowsProcessStartMethodConverter(Type type) : base(type)
		{
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
		{
			IComponent comp = context != null ? context.Instance as IComponent : null;
			ITargetEnvironmentService serv = comp != null && comp.Site != null
				? comp.Site.GetService(typeof(ITargetEnvironmentService)) as ITargetEnvironmentService : null;
			if (serv == null)
				return base.GetStandardValues(context);

			TargetEnvironment environment = serv.GetTargetEnvironment();
			List<object> values = new List<object>();
			foreach (object value in base.GetStandardValues(context))
			{
				FieldInfo field = EnumType.GetField(value.ToString());
				TargetEnvironmentAttribute attribute = field != null
					? (TargetEnvironmentAttribute)Attribute.GetCustomAttribute(field, typeof(TargetEnvironmentAttribute)) : null;
				if (attribute == null || attribute.TargetEnvironment <= environment)
					values.Add(value);
			}
			return new StandardValuesCollection(values);
		}
	}
}
