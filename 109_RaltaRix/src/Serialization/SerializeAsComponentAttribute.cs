/*
 * Marks a class, and through inheritance its subclasses, with a yes/no component-serialization
 * flag. The shared Yes, No and Default instances compare by flag value rather than by identity,
 * and a false flag counts as the default.
 */
using System;

namespace RaltaRix.Serialization
{
    [AttributeUsage( AttributeTargets.Class, Inherited = true, AllowMultiple = false )]
    public class SerializeAsComponentAttribute: Attribute
    {
        private bool mShouldSerializeAsComponent;

        public static readonly SerializeAsComponentAttribute Default;
        public static readonly SerializeAsComponentAttribute No;
        public static readonly SerializeAsComponentAttribute Yes;

        static SerializeAsComponentAttribute()
        {
            Yes = new SerializeAsComponentAttribute( true );
            No = new SerializeAsComponentAttribute( false );
            // This must come after No is assigned: static fields start out null, so assigning
            // Default first would leave it null and IsDefaultAttribute would always return false.
            Default = No;
        }

        public SerializeAsComponentAttribute( bool serializeAsComponent )
        {
            mShouldSerializeAsComponent = serializeAsComponent;
        }

        public override bool Equals( object value )
        {
            if ( value == this )
            {
                return true;
            }

            // A null value, or a value of another type, casts to null and falls through to false.
            var castedVal = value as SerializeAsComponentAttribute;
            if ( castedVal != null &&
                castedVal.mShouldSerializeAsComponent == mShouldSerializeAsComponent )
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
            // Hashes only the flag, matching Equals, so Yes and any other instance built with true
            // hash alike.
            return mShouldSerializeAsComponent.GetHashCode();
        }

        /// <summary>
        /// Gets a value indicating whether the current value of the <see cref="SerializeAsComponentAttribute"/> is the default value for the attribute.
        /// </summary>
        /// <returns>true if the value of this instance is the default value; otherwise, false.</returns>
        public override bool IsDefaultAttribute()
        {
            // Default is No, so an instance built with false returns true here and one built with
            // true returns false.
            return Equals( Default );
        }

        public bool ShouldSerializeAsComponent
        {
            get { return mShouldSerializeAsComponent; }
        }
    }
}
