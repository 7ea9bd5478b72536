/*
 * Marks a property, including an inherited one, with a yes/no reference-serialization flag.
 * Instances are equal whenever their flags match, and false is the default.
 */
using System;

namespace RaltaRix.Serialization
{
    [AttributeUsage( AttributeTargets.Property, Inherited = true, AllowMultiple = false )]
    public class SerializeAsReferenceAttribute: Attribute
    {
        private bool mShouldSerializeAsReference;

        public static readonly SerializeAsReferenceAttribute Default;
        public static readonly SerializeAsReferenceAttribute No;
        public static readonly SerializeAsReferenceAttribute Yes;

        static SerializeAsReferenceAttribute()
        {
            Yes = new SerializeAsReferenceAttribute( true );
            No = new SerializeAsReferenceAttribute( false );
            // This must follow the assignment of No, because a static field read earlier is still
            // null and Default would stay null.
            Default = No;
        }

        public SerializeAsReferenceAttribute( bool serializeAsReference )
        {
            mShouldSerializeAsReference = serializeAsReference;
        }

        public override bool Equals( object value )
        {
            if ( value == this )
            {
                return true;
            }

            // A null argument, or one of a different attribute type, becomes null here and makes
            // Equals return false.
            var castedVal = value as SerializeAsReferenceAttribute;
            if ( castedVal != null &&
                castedVal.mShouldSerializeAsReference == mShouldSerializeAsReference )
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Uses only the flag so that equal attributes always share a hash code, for example
            // Yes and any instance built with true.
            return mShouldSerializeAsReference.GetHashCode();
        }

        /// <summary>
        /// Gets a value indicating whether the current value of the <see cref="SerializeAsReferenceAttribute"/> is the default value for the attribute.
        /// </summary>
        /// <returns>true if the value of this instance is the default value; otherwise, false.</returns>
        public override bool IsDefaultAttribute()
        {
            // Because Default is No, this returns true exactly when the flag is false.
            return Equals( Default );
        }

        public bool ShouldSerializeAsReference
        {
            get { return mShouldSerializeAsReference; }
        }
    }
}
