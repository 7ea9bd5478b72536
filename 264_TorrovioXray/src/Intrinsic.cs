/*
 * Holds one attribute's value of type T, read through a delegate, with a default to fall back on.
 * Update polls the delegate, stores the result in Value and sets Changed when the new value
 * differs. Once Changed is true, Update stops reading until something outside clears it. The
 * IntrinsicSerializable side exposes Value as an object, and AttributeName is kept out of JSON
 * output.
 */
using Newtonsoft.Json;
using System;

namespace Torrovio.Xray
{
    public class Intrinsic<T> : IntrinsicSerializable
    {
        private const string ClassName = "Intrinsic<>";
        #region Private Members

        /// <summary>
        /// The function get value delegate.
        /// </summary>
        private GetValueDelegate mGetValueDelegate;

        /// <summary>
        /// The attribute name.
        /// </summary>
        private string mAttributeName;

        /// <summary>
        /// The value.
        /// </summary>
        private T mValue;

        /// <summary>
        /// The default value.
        /// </summary>
        private T mDefaultValue;

        /// <summary>
        /// Whether a value has been assigned.
        /// </summary>
        private bool mHasValue;
        #endregion
        #region Constructors

        /// <summary>
        /// Leaves name, delegate and default at their type defaults, so Value yields default(T)
        /// until it is assigned.
        /// </summary>
        public Intrinsic()
        {
        }
        public Intrinsic(string attributeName, GetValueDelegate getValueDelegate, T defaultValue)
        {
            
            this.mAttributeName = attributeName;
            this.mGetValueDelegate = getValueDelegate;
            this.mDefaultValue = defaultValue;
        }

        /// <summary>
        /// The default becomes default(T), for example 0 for int or null for a reference type.
        /// </summary>
        public Intrinsic(string attributeName, GetValueDelegate getValueDelegate) : this(attributeName, getValueDelegate, default(T))
        {
        }



        #endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets a value indicating whether changed.
        /// </summary>
        public bool Changed
        {
            get;set;
        }

        /// <summary>
        /// Gets the value.  Will return a value from the DB if there is one, otherwise
        /// it will will return the value from the default object.
        /// </summary>
        public T Value
        {
            // The stored value wins only if it is both non-null and assigned; with default "x",
            // assigning null still reads back as "x".
            get
            {
                if (this.mValue != null)
                    if (this.mHasValue)
                        return this.mValue;
                                     
                return mDefaultValue;
            }
            set
            {
                this.mValue = value;
                // Set even when null is assigned, so only the null check in the getter sends reads
                // back to the default.
                this.mHasValue = true;
            }
        }

        /// <summary>
        /// Gets the attribute name.
        /// </summary>
        [JsonIgnore()]
        public string AttributeName
        {
            get { return this.mAttributeName; }
        }

        #endregion
        #region Public Methods and Operators

        /// <summary>
        /// The get value.
        /// </summary>
        /// <returns>
        /// The value.
        /// </returns>
        object IntrinsicSerializable.GetValue()
        {
            return this.Value;
        }

        /// <summary>
        /// The update.
        /// </summary>
        /// <param name="changedValue">
        /// The changed value.
        /// </param>
        /// <returns>
        /// The changed flag.
        /// </returns>
        public bool Update(bool changedValue)
        {
            // While Changed is true, the caller's flag is echoed and the delegate is not called,
            // so Value stays frozen.
            if (Changed) return changedValue;

            // The cast throws if the delegate returns an object that is not a T, or null for a
            // non-nullable value type.
            T getValue = (T)this.mGetValueDelegate();
            // Compares against Value, which may still be the default; with default 0 and the
            // delegate returning 0, nothing counts as changed, though the 0 is still stored.
            bool changed = !Equals(this.Value, getValue);
            this.Value = getValue;
            if (changed)
            {
                // Passing false stores the new value without flagging it, and the method then
                // returns false.
                Changed = changedValue;
                return changedValue;
            }
            return false;
        }

        /// <summary>
        /// The to string.
        /// </summary>
        /// <returns>
        /// The value as text.
        /// </returns>
        public override string ToString()
        {
            // A null value is shown as the text "(null)".
            if (Value != null) return Value.ToString();
            return "(null)";
        }

        #endregion
    }
}
