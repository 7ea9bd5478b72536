/*
 * Exposes a method's parameters and optional result as one flat set of properties through
 * ICustomTypeDescriptor, so a property-based editor can show and edit test values. The constructor
 * stores the parameter descriptors first, in the order given, and the result descriptor last. Both
 * the index-based and the name-based accessors read and write through those descriptors, passing
 * null as the component.
 */
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Torrovio.Studio.Runtime.Services;

public class MethodDescriptor : IMethodDescriptor, ICustomTypeDescriptor
{
	private readonly List<TestValuePropertyDescriptor> mPropertyDescriptors = new();

	public MethodDescriptor(IEnumerable<ParameterPropertyDescriptor> paramDescriptors, ResultPropertyDescriptor? resultDescriptor)
	{
		if (paramDescriptors != null)
		{
			mPropertyDescriptors.AddRange(paramDescriptors);
		}

		if (resultDescriptor != null)
		{
			mPropertyDescriptors.Add(resultDescriptor);
		}
	}

	#region IMethodDescriptor Members

	public IComponent Instance { get; set; }

	/// <summary>
	/// The index counts parameters in constructor order, and the result, if there is one, takes the
	/// last index; an out-of-range index throws from ElementAt.
	/// </summary>
	public object GetValue(int paramIndex)
	{
		return mPropertyDescriptors.ElementAt(paramIndex).GetValue(null);
	}

	public object GetValue(string paramName)
	{
		return GetParamDescriptor(paramName).GetValue(null);
	}

	public void SetValue(int paramIndex, object value)
	{
		mPropertyDescriptors.ElementAt(paramIndex).SetValue(null, value);
	}

	public void SetValue(string paramName, object? value)
	{
		GetParamDescriptor(paramName).SetValue(null, value);
	}

	/// <summary>
	/// Finds the single result descriptor by its type and throws when the method had none.
	/// </summary>
	public void SetResultValue(object value)
	{
		TestValuePropertyDescriptor? resultPropertyDescriptor =
			mPropertyDescriptors.SingleOrDefault(d => d is ResultPropertyDescriptor);

		if (resultPropertyDescriptor == null)
		{
			throw new ApplicationException("No result defined.");
		}

		resultPropertyDescriptor.SetValue(null, value);
	}

	#endregion

	#region ICustomTypeDescriptor Members

	/// <summary>
	/// The ICustomTypeDescriptor members report no attributes, events, converter, editor or
	/// defaults, and return the class name for both names.
	/// </summary>
	public AttributeCollection GetAttributes()
	{
		return new AttributeCollection(Array.Empty<Attribute>());
	}

	public string GetClassName()
	{
		return nameof(MethodDescriptor);
	}

	public string GetComponentName()
	{
		return nameof(MethodDescriptor);
	}

	public TypeConverter GetConverter()
	{
		return null!;
	}

	public EventDescriptor GetDefaultEvent()
	{
		return null!;
	}

	public PropertyDescriptor GetDefaultProperty()
	{
		return null!;
	}

	public object GetEditor(Type editorBaseType)
	{
		return null!;
	}

	public EventDescriptorCollection GetEvents()
	{
		return new EventDescriptorCollection(new EventDescriptor[0]);
	}

	public EventDescriptorCollection GetEvents(Attribute[]? attributes)
	{
		return GetEvents();
	}

	/// <summary>
	/// Returns every parameter and the result in constructor order, whatever attribute filter is
	/// passed.
	/// </summary>
	public PropertyDescriptorCollection GetProperties()
	{
		var props = mPropertyDescriptors.ToArray();
		return new PropertyDescriptorCollection(props);
	}

	public PropertyDescriptorCollection GetProperties(Attribute[]? attributes)
	{
		return GetProperties();
	}

	public object? GetPropertyOwner(PropertyDescriptor pd)
	{
		throw new NotSupportedException();
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// A blank or whitespace name throws ArgumentNullException, and a name that matches no
	/// descriptor throws ApplicationException; SingleOrDefault also throws if two descriptors share
	/// a name.
	/// </summary>
	private TestValuePropertyDescriptor GetParamDescriptor(string paramName)
	{
		if (string.IsNullOrWhiteSpace(paramName))
		{
			throw new ArgumentNullException(nameof(paramName));
		}

		var paramDescriptor =
			mPropertyDescriptors.SingleOrDefault(p => p.Name == paramName);

		if (paramDescriptor == null)
		{
			throw new ApplicationException("Unable to find parameter named: '" + paramName + "'");
		}

		return paramDescriptor;
	}

	#endregion
}
