using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Automation
{
    /// <summary>
    /// A property a connectable adds for a fitting. On a component that handles its dynamic
    /// properties the value is that component's property of the same name; on any other object it
    /// is held here for each object, starting from the default value. It tells when a value changes.
    /// </summary>
    public class PropertyConnectionInfo : SerializablePropertyInfo
    {
        #region Fields
        private readonly object mDefaultValue;
        private readonly ConditionalWeakTable<object, StrongBox<object>> mValueFromInstance = new ConditionalWeakTable<object, StrongBox<object>>();
        #endregion

        #region Constructors
        public PropertyConnectionInfo(string name, Type type, bool canRead, bool canWrite, object defaultValue)
            : base(name, type, canRead, canWrite)
        {
            mDefaultValue = defaultValue;
        }
        #endregion

        #region Events
        /// <summary>
        /// Raised (with the component as sender) when the value of a component changes.
        /// </summary>
        public event EventHandler ValueChanged;
        #endregion

        #region Properties
        /// <summary>
        /// The value a component holds before one is set.
        /// </summary>
        public object DefaultValue
        {
            get { return mDefaultValue; }
        }
        #endregion

        #region Public Overrides
        public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            if (obj is IDynamicPropertyHandler handler)
            {
                return handler.GetPropertyValue(mName, string.Empty);
            }
            if (obj != null && mValueFromInstance.TryGetValue(obj, out StrongBox<object> box))
            {
                return box.Value;
            }
            return mDefaultValue;
        }

        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, CultureInfo culture)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            if (Equals(GetValue(obj, invokeAttr, binder, index, culture), value))
            {
                return;
            }
            if (obj is IDynamicPropertyHandler handler)
            {
                handler.SetPropertyValue(mName, value, string.Empty);
            }
            else
            {
                mValueFromInstance.GetValue(obj, o => new StrongBox<object>(mDefaultValue)).Value = value;
            }
            ValueChanged?.Invoke(obj, EventArgs.Empty);
        }
        #endregion
    }
}
