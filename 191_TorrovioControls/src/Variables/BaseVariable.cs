/*
 * A generic variable component that holds one value of T under a lock and raises ValueChanged when
 * a set actually changes it. Subclasses read mValue directly while holding mValueLock and write
 * through Value, so the event still fires.
 */
using RaltaRix.Serialization;
using Torrovio.RaltaRix;
using System;
using System.ComponentModel;
using RaltaRix.TypeManagement;
using System.Linq;

namespace Torrovio.Controls.Variables
{ 
    [DesignerCategory("Code")]
    [Variable]
    [Sensitive]
    public class BaseVariable<T> : System.ComponentModel.Component, IBaseVariable
    {
        /// <summary>
        /// Monitor locks are reentrant, so subclasses may set Value while already holding this
        /// lock. In that case, handlers run inside it.
        /// </summary>
        protected readonly object mValueLock = new object();

        [Description("Variable value type.")]
        public Type VariableType { get; } = typeof(T);

        protected T mValue;
        public virtual event EventHandler<ValueChangedEventArgs<T>> ValueChanged;
        [Encryption(EncryptionMethod.Aes),
        MemberVisibility(MemberVisibilityLevel.TheWorld),
        Sensitive,
        RefreshProperties(RefreshProperties.All), 
        Description("Variable value.")]
        public virtual T Value
        {
            get
            {
                lock (mValueLock)
                {
                    return mValue;
                }
            }
            set
            {
                T oldValue;
                T newValue;
                // The value is swapped under the lock and the event is raised after it is
                // released. object.Equals suppresses the event for an equal value, so setting 5
                // over 5 raises nothing.
                lock (mValueLock)
                {
                    oldValue = mValue;
                    mValue = value;
                    newValue = mValue;
                }

                if (!object.Equals(oldValue, newValue))
                {
                    OnValueChanged(oldValue, newValue);
                }
            }
        }

        [
        MemberVisibility(MemberVisibilityLevel.Framework),
        Description("Indicates if the variable value should be encrypted when saved to disk."),
        Browsable(true),
        DefaultValue(true)
        ]
        public virtual bool Encrypt { get; set; } = true;

        protected bool ShouldEncryptValue()
        {
            return this.Encrypt;
        }

        protected void OnValueChanged(T oldValue, T newValue)
        {
            this.ValueChanged?.Invoke(this, new ValueChangedEventArgs<T>(oldValue, newValue));
        }
    }
}
