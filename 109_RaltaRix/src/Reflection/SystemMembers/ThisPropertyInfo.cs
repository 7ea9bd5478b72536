using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.ComponentModel;

namespace RaltaRix.Reflection.SystemMembers
{
	/// <summary>
    ///     This <c>PropertyInfo</c> object is passed back from Reflector if and only if Reflector is
    ///     looking up the <b>This</b> property.  This object wraps the <c>Application</c> object and is used by the
    ///     Engine for controlling when an object representing this Application passes up / down the object stack.
    ///     <para>
    ///         If this object is evaluated, it always returns the Application object back to the object resolving the
    ///     </para>
    ///     property.
	/// </summary>
	public class ThisPropertyInfo : PropertyInfo
	{
		#region Fields

        /// <summary>
        /// Set only by the instance constructor and null otherwise. Its presence decides how
        /// equality and hashing behave.
        /// </summary>
        private readonly object mInstance;
		private readonly Type mPropertyType;
		private const string PROPERTY_NAME = "This";

		#endregion

		#region Constructors / Destructors
        /// <summary>
        ///     CTOR
        /// </summary>
        /// <param name="instance">REQUIRED: A reference to the object to return from GetValue</param>
        public ThisPropertyInfo( object instance )
            : base()
        {
            mInstance = instance;
            // PropertyType is resolved once, here, and never changes. DeclaringType instead
            // reports the raw runtime type of the instance, so the two can differ for the same
            // object.
            mPropertyType = Reflector.GetTypeFromInstance( mInstance, false );
        }

        /// <summary>
        ///     CTOR
        /// </summary>
        /// <param name="propertyType">REQUIRED: The type of object that instance is (or can be evaluated as in ObjectResolver)</param>
        /// <remarks>
        ///     <para>
        ///         This CTOR is only called by Reflector when creating a look-up for a request property name
        ///     of <b>This</b>.
        ///     </para>
        ///     <para>
        ///         <b>IMPORTANT:</b> The <c>instance</c> parameter for this PropertyInfo is <i>not</i>
        ///         populated; as it has to be provided in the GetValue method.
        ///     </para>
        /// </remarks>
        public ThisPropertyInfo( Type propertyType )
            : base()
        {
            // mInstance stays null on this path, so DeclaringType returns null and equality and
            // hashing fall back to the type.
            mPropertyType = propertyType;
        }

		#endregion

		#region Public Methods

        public override Object GetValue( Object obj, Object[] index )
        {
            // The value is whatever object the caller passes in, not the instance given to the
            // constructor. The index argument is ignored.
            return obj;
        }

        public override Object GetValue( Object obj, BindingFlags invokeAttr, Binder binder, Object[] index, System.Globalization.CultureInfo culture )
        {
            // Same rule as the shorter overload. The binding flags, binder, index and culture have
            // no effect.
            return obj;
        }

        /// <summary>
        ///     NOT SUPPORTED.
        /// </summary>
        public override void SetValue( Object obj, Object value, Object[] index )
        {
        }

        /// <summary>
        ///     NOT SUPPORTED.
        /// </summary>
        public override void SetValue( Object obj, Object value, BindingFlags invokeAttr, Binder binder, Object[] index, CultureInfo culture )
        {
        }

        /// <summary>
        ///     Returns the runtime type of the object that the <c>instance</c> passed to the CTOR refers to;
        ///     <c>null</c> if no instance was given.
        /// </summary>
		public override Type DeclaringType
		{
			get { return( mInstance?.GetType() ); }
		}

        public override Object[] GetCustomAttributes( bool inherit )
		{
			// A fresh array is built on each call, so a caller that changes it does not affect
			// later calls.
			Attribute[] attribs = 
				new Attribute[] { new DescriptionAttribute( "A reference to this object." ) };

			return( attribs );
		}

        public override Object[] GetCustomAttributes( Type attributeType, bool inherit )
		{
			// this one is easy; just filter the CustomAttributes from all 
			Attribute[] allAttributes = GetCustomAttributes( true ) as Attribute[];

			ArrayList attribs = new ArrayList();

			foreach( Attribute attrib in allAttributes )
			{
				// The match is on the exact type, so subclasses of attributeType are not returned.
				// A null attributeType matches nothing and gives an empty array.
				if( attrib.GetType() == attributeType )
					attribs.Add( attrib );
			}

			// The result is always an Attribute[], empty rather than null when nothing matches.
			Attribute[] matchingAttributes = attribs.ToArray( typeof( Attribute ) ) as Attribute[];

			return( matchingAttributes );
		}

        /// <summary>
        ///     Returns a value whether or not the object this <c>PropertyInfo</c> represents is an attribute type.
        ///     In this case, we have dealt with that already and this is always <c>false</c>.
        /// </summary>
        /// <param name="attributeType">NOT USED</param>
        /// <param name="inherit">NOT USED</param>
        /// <returns>Always <c>false</c>.</returns>
        public override bool IsDefined( Type attributeType, bool inherit )
		{
			return( false );
		}

        /// <summary>
        ///     Simply returns the <b>This</b> property name for this PropertyInfo object.
        /// </summary>
        /// <value>Always <b>This</b>.</value>
		public override String Name
		{
			get { return( PROPERTY_NAME ); }
		}

        public override Type ReflectedType
		{
			get { return( null ); }
		}

        public override PropertyAttributes Attributes
		{
			get { return( PropertyAttributes.None ); }
		}

        /// <summary>
        ///     This property always can read the object.
        /// </summary>
        public override bool CanRead
		{
			get { return( true ); }
		}

        /// <summary>
        ///     CanWrite always returns <c>false</c>.
        /// </summary>
        public override bool CanWrite
		{
			get { return( false ); }
		}

        public override MethodInfo[] GetAccessors( bool nonPublic )
		{
			// These are empty arrays rather than null, so callers can enumerate them without a
			// null check.
			MethodInfo[] infos = new MethodInfo[] { };
			return( infos );
		}

        public override MethodInfo GetGetMethod( bool nonPublic )
		{
			// this is...not a field method...so there is none for us
			return( null );
		}

        /// <summary>
        ///     NOT SUPPORTED.
        /// </summary>
        public override ParameterInfo[] GetIndexParameters()
		{
			// No index parameters means reflection treats this as a plain, non-indexed property.
			ParameterInfo[] infos = new ParameterInfo[] { };
			return( infos );
		}

        /// <summary>
        ///     Returns <c>null</c> simply because this <c>PropertyInfo</c> can not be written to.
        /// </summary>
        /// <param name="nonPublic">NOT USED</param>
        public override MethodInfo GetSetMethod( bool nonPublic )
		{
			// yep; no set method...it's read-only!
			return( null );
		}

        /// <summary>
        ///     Returns the <b>resolved</b> runtime type of object for the object that this <c>PropertyInfo</c> Represents.
        /// </summary>
        /// <remarks>
        ///     <para>
        ///     This property prefers the <c>instance</c> passed to the CTOR; but will execute the ObjectResolver (i.e.
        ///     <c>TypeFromInstance</c>) to determine the type of the object.  This is done as you might have passed an
        ///     <c>Application</c>, <c>ObjectSpan</c>, <c>ActiveObject</c> or some such object.  Each of which would, when
        ///     resolved return the <c>Type</c> for something else.
        ///     </para>
        ///     <para>
        ///         Example - Suppose this action is written:<br />
        ///         <c>.This.TypeName</c><br />
        ///         And we are within the context of a <c>ControlSpan</c>.  <c>This</c> property returns any type of object
        ///         passed (<c>TypeFromInstance</c> is not executed in the CTOR); so in this case we would have a type of
        ///         <c>ControlSpan</c> (a managed object, not foreign).  However; we actually want to get the <c>TypeName</c>
        ///         of the foreign object; in this case a <c>System.Windows.Forms.Button</c>.  <c>mPropertyType</c> shields
        ///         the user of ThisPropertyInfo from getting the wrong (i.e. not the desired) result.
        ///     </para>  
        /// </remarks>
        public override Type PropertyType
		{
			get { return( mPropertyType ); }
		}
		
		#endregion

		#region Operators

        public static bool operator ==( ThisPropertyInfo propInfo1, ThisPropertyInfo propInfo2 )
        {
            // The casts to object force reference comparison. Using == on the typed operands here
            // would call this operator again.
            if( (object)propInfo1 == (object)propInfo2 )
                return true;
            // Only one side can be null at this point, since both null was caught by the reference
            // check above.
            if( (object)propInfo1 == null || (object)propInfo2 == null )
                return false;
            
            // Check the mInstance FIRST (priorityzed) first; only if its not set
            // do we compare on this.PropertyType.
            if (propInfo1.mInstance != null)
                return propInfo1.mInstance == propInfo2.mInstance;
            else
                return propInfo1.mPropertyType == propInfo2.mPropertyType;
        }

        public static bool operator !=( ThisPropertyInfo propInfo1, ThisPropertyInfo propInfo2 )
        {
            return !( propInfo1 == propInfo2 );
        }

		#endregion

		#region Overrides

		/// <summary>
		///     If obj is a ThisPropertyInfo object -- then we invoke the == (= =) operator to
		///     determine equality.  It determines equality based on the different (but same)
		///     behaviors for the instance CTOR versus the propertyType CTOR.
		/// </summary>
		/// <param name="obj"> An object, typically a ThisPropertyInfo, to compare to this object</param>
		public override bool Equals( object obj )
        {
			ThisPropertyInfo tpInfo = obj as ThisPropertyInfo;
            // The cast to object avoids calling the overloaded == with a null operand.
            if( (object)tpInfo == null )
                return false;
            else
                return this == tpInfo; 
        }
        
        /// <summary>
        ///     Computes a hash code using both the <c>mInstance</c> or <c>mPropertyType</c> depending
        ///     on which CTOR was called.
        /// </summary>
        /// <returns>
        ///     If the <c>mInstance</c> CTOR member is not null (i.e. the object was constructed with one)
        ///     then the hashcode of <c>mInstance</c> is returned, NOT using this.PropertyType.  If
        ///     <c>mInstance</c> is null, then <c>mPropertyType</c> is used and it's hashcode is returned.
        ///     If both are null, zero is returned.
        /// </returns>
        public override int GetHashCode()
        {
            // This follows the same instance-first priority as ==, so wrappers of one instance
            // share a hash code.
            if( mInstance != null)
                return( mInstance.GetHashCode() );
            else if( mPropertyType != null )
                return( mPropertyType.GetHashCode() );
            else
                return( 0 );            
        }

        #endregion
	}
}
