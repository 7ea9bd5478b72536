/*
 * Wraps a fixed list of property descriptors so they can be read and written as parameters, either
 * by position or by name, and also exposed through ICustomTypeDescriptor to code that enumerates
 * properties. The values are stored by the descriptors themselves. Every get and set passes null
 * as the component, so each descriptor must keep its own value, as CustomValuesPropertyDescriptor
 * does. Events, attributes, converters and editors are all reported as empty or null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Torrovio.Studio.Shared;

namespace Torrovio.Options.Services;

public class CustomValuesMethodDescriptor : IMethodDescriptor, ICustomTypeDescriptor
{
    /// <summary>
    /// The order of this list is the index order used by GetValue(int) and SetValue(int).
    /// </summary>
    private readonly List<PropertyDescriptor> mPropertyDescriptors = new List<PropertyDescriptor>();

    public CustomValuesMethodDescriptor(IEnumerable<PropertyDescriptor> propDescriptors)
    {
        if (propDescriptors == null)
        {
            throw new ArgumentNullException(nameof(propDescriptors));
        }

        // The sequence is enumerated once here, so later changes to the caller's source are not
        // seen.
        mPropertyDescriptors.AddRange(propDescriptors);
    }

    public IComponent Instance { get; set; }

    public object GetValue(int paramIndex)
    {
        // ElementAt throws ArgumentOutOfRangeException when the index is negative or past the end.
        return mPropertyDescriptors.ElementAt(paramIndex).GetValue(null);
    }

    public object GetValue(string paramName)
    {
        return GetPropertyDescriptor(paramName).GetValue(null);
    }

    public void SetValue(int paramIndex, object value)
    {
        mPropertyDescriptors.ElementAt(paramIndex).SetValue(null, value);
    }

    public void SetValue(string paramName, object value)
    {
        GetPropertyDescriptor(paramName).SetValue(null, value);
    }

    public void SetResultValue(object value)
    {
        // There is no result slot, only named parameters.
        throw new NotSupportedException();
    }

    public AttributeCollection GetAttributes()
    {
        return new AttributeCollection(Array.Empty<Attribute>());
    }

    public string GetClassName()
    {
        return nameof(CustomValuesMethodDescriptor);
    }

    public string GetComponentName()
    {
        return nameof(CustomValuesMethodDescriptor);
    }

    public TypeConverter GetConverter()
    {
        return null;
    }

    public EventDescriptor GetDefaultEvent()
    {
        return null;
    }

    public PropertyDescriptor GetDefaultProperty()
    {
        return null;
    }

    public object GetEditor(Type editorBaseType)
    {
        return null;
    }

    public EventDescriptorCollection GetEvents()
    {
        return new EventDescriptorCollection(Array.Empty<EventDescriptor>());
    }

    public EventDescriptorCollection GetEvents(Attribute[] attributes)
    {
        return GetEvents();
    }

    public PropertyDescriptorCollection GetProperties()
    {
        // Each call builds a new collection from a snapshot array of the current descriptors.
        return new PropertyDescriptorCollection(mPropertyDescriptors.ToArray());
    }

    public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
    {
        return GetProperties();
    }

    public object GetPropertyOwner(PropertyDescriptor pd)
    {
        // This object is reported as the owner even though the descriptors ignore the component
        // they are given.
        return this;
    }

    private PropertyDescriptor GetPropertyDescriptor(string paramName)
    {
        // A name that is empty or only whitespace is rejected with ArgumentNullException, not only
        // a null name.
        if (string.IsNullOrWhiteSpace(paramName))
        {
            throw new ArgumentNullException(nameof(paramName));
        }

        // Names are compared case-sensitively with ==, and SingleOrDefault throws
        // InvalidOperationException if two descriptors share a name.
        var descriptor = mPropertyDescriptors.SingleOrDefault(p => p.Name == paramName);
        if (descriptor == null)
        {
            // An unknown name fails loudly instead of returning null.
            throw new ApplicationException($"Parameter not found: '{paramName}'");
        }

        return descriptor;
    }
}
