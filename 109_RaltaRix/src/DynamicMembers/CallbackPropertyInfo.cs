using System;
using System.Reflection;

namespace RaltaRix.DynamicMembers
{
  /// <summary>
  /// A property that reads and writes its value through callbacks given by its owner
  /// (the owner keeps the value, for example the default value of a fitting).
  /// </summary>
  public class CallbackPropertyInfo : SerializablePropertyInfo, IDisposable
  {
    #region Fields
    private GetValueDelegate mGetValue;
    private SetValueDelegate mSetValue;
    private PropertyInfo mSourceProperty;
    #endregion

    #region Constructors
    /// <summary>
    /// A property of the given name and type whose value comes from <paramref name="getValue"/>
    /// and goes to <paramref name="setValue"/>.
    /// </summary>
    public CallbackPropertyInfo(string name, Type type, bool canRead, bool canWrite, GetValueDelegate getValue, SetValueDelegate setValue)
      : base(name, type, canRead, canWrite)
    {
      mGetValue = getValue;
      mSetValue = setValue;
    }

    /// <summary>
    /// A property that stands for <paramref name="propertyInfo"/> (its name, type and attributes)
    /// and keeps its value through the callbacks.
    /// </summary>
    public CallbackPropertyInfo(PropertyInfo propertyInfo, GetValueDelegate getValue, SetValueDelegate setValue)
      : this(propertyInfo.Name, propertyInfo.PropertyType, propertyInfo.CanRead, propertyInfo.CanWrite, getValue, setValue)
    {
      mSourceProperty = propertyInfo;
    }
    #endregion

    #region Public Overrides
    public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, System.Globalization.CultureInfo culture)
    {
      return mGetValue != null ? mGetValue(mName) : null;
    }

    public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, System.Globalization.CultureInfo culture)
    {
      mSetValue?.Invoke(mName, value);
    }

    public override object[] GetCustomAttributes(bool inherit)
    {
      return mSourceProperty != null ? mSourceProperty.GetCustomAttributes(inherit) : base.GetCustomAttributes(inherit);
    }

    public override object[] GetCustomAttributes(Type attributeType, bool inherit)
    {
      return mSourceProperty != null ? mSourceProperty.GetCustomAttributes(attributeType, inherit) : base.GetCustomAttributes(attributeType, inherit);
    }

    public override bool IsDefined(Type attributeType, bool inherit)
    {
      return mSourceProperty != null ? mSourceProperty.IsDefined(attributeType, inherit) : base.IsDefined(attributeType, inherit);
    }
    #endregion

    #region IDisposable
    /// <summary>
    /// Lets go of the callbacks and of the property this one stands for.
    /// </summary>
    public void Dispose()
    {
      mGetValue = null;
      mSetValue = null;
      mSourceProperty = null;
    }
    #endregion
  }
}
