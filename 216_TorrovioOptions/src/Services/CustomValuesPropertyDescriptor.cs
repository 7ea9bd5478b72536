/*
 * Acts as a property descriptor that keeps one value in its own field instead of reading it from a
 * component. Only the name and property type are borrowed from the wrapped descriptor, so it can
 * act as a standalone editable value slot.
 */
using System;
using System.ComponentModel;
using Torrovio.Studio.Shared;

namespace Torrovio.Options.Services;

public class CustomValuesPropertyDescriptor : PropertyDescriptor
{
    private object mValue;
    private readonly PropertyDescriptor mPropertyDescriptor;

    /// <summary>
    /// The wrapped descriptor's attributes are dropped, and only its name is kept.
    /// </summary>
    public CustomValuesPropertyDescriptor(PropertyDescriptor pd) : base(pd.Name, Array.Empty<Attribute>())
    {
        mPropertyDescriptor = pd;
    }

    public override bool CanResetValue(object component)
    {
        return false;
    }

    /// <summary>
    /// The component is ignored, and the value stays null until SetValue is called.
    /// </summary>
    public override object GetValue(object component)
    {
        return mValue;
    }

    public override void SetValue(object component, object value)
    {
        mValue = value;
    }

    public override void ResetValue(object component)
    {
        throw new NotSupportedException();
    }

    public override bool ShouldSerializeValue(object component)
    {
        return false;
    }

    public override Type ComponentType => typeof(IComponent);

    public override bool IsReadOnly => false;

    public override Type PropertyType => mPropertyDescriptor.PropertyType;
}
