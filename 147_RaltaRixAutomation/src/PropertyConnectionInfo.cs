using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Automation
{
    /// <summary>
    /// A property a connectable adds for a fitting: it holds a value for each component it is
    /// read from or written to, starting from its default value, and tells when one changes.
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
            StrongBox<object> box = mValueFromInstance.GetValue(obj, o => new StrongBox<object>(mDefaultValue));
            if (Equals(box.Value, value))
            {
                return;
            }
            box.Value = value;
            ValueChanged?.Invoke(obj, EventArgs.Empty);
        }
        #endregion
    }
}
