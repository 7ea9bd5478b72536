/*
 * Records one method parameter as plain strings and flags, so it can be serialized and later
 * compared against reflected parameters or other prototypes. These cover the type name and
 * assembly, the parameter name and position, read/write and this markers, and a default value. The
 * ParameterInfo constructor fills these fields through ParamInfoHelper. The two Matches overloads
 * decide equality, and the reflection overload tolerates by-ref markers, dynamic assemblies and
 * version differences.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Newtonsoft.Json;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Stores simple descriptive information about a ParameterInfo object.
	/// </summary>
	[ExtendedMetadata( true )]
	public class ParameterPrototype
	{
		public ParameterPrototype()
		{
		}

		public ParameterPrototype( ParameterInfo paramInfo )
		{
			// TypeName and TypeAssemblyName come from the type returned by
			// ParamInfoHelper.GetFundamentalType, not directly from ParameterType.
			Type type = ParamInfoHelper.GetFundamentalType( paramInfo );
			TypeName = type.FullName;
			TypeAssemblyName = type.Assembly.GetName().Name;
			ParamName = paramInfo.Name;
			Position = paramInfo.Position;
			CanRead = ParamInfoHelper.CanRead( paramInfo );
			CanWrite = ParamInfoHelper.CanWrite( paramInfo );
			IsThis = ParamInfoHelper.IsThis( paramInfo );
			
			// IsControlBound depends on ControlBoundParameterAttribute on that type or its base
			// types, not on the parameter itself.
			IsControlBound = type.IsDefined( typeof ( ControlBoundParameterAttribute ), true );

			// CustomEditorType is copied only from a DynamicParameterInfo, and other parameters
			// leave it null.
			var di = paramInfo as DynamicParameterInfo;
      if ( di != null ) {
        CustomEditorType = di.CustomEditorType;
      }
		}

		public string TypeName { get; set; }

		public string TypeAssemblyName { get; set; }

		public string ParamName { get; set; }

		public int Position { get; set; }

		public bool CanRead { get; set; }

		public bool CanWrite { get; set; }

		public bool IsThis { get; set; }

		public string DefaultValue { get; set; }

		public bool DefaultSet { get; set; }

		public string CastTypeName { get; set; }

		public string CustomEditorType { get; set; }

		[DefaultValue( false )]
		[JsonIgnore]
		public bool IsControlBound { get; set; }

		/// <summary>
		/// Returns true if the given ParameterInfo matches this ParameterType.
		/// </summary>
		public bool Matches( ParameterInfo paramInfo ) {

      //First we need to make sure that the type is in the correct position. Otherwise we might match
      //Member_Info like  ToString( object obj ) to ToString() as they both have an 'IsThis' parameter
      //But the positions in the parameter list are different.
      if( paramInfo.Position != Position )
        return false;

      if( ParamInfoHelper.IsThis( paramInfo ) != IsThis )
        return false;


      // FullName is null for generic type parameters, so those never match.
      string paramInfoTypeName = paramInfo.ParameterType.FullName;
      if( string.IsNullOrEmpty( paramInfoTypeName ) )
        return false;

      // By-ref types end in &. A ref System.Int32 parameter, named System.Int32&, becomes
      // System.Int32 and matches a prototype stored with or without the &.
      if( paramInfoTypeName.EndsWith( "&" ) )
        paramInfoTypeName = paramInfoTypeName.Substring( 0, paramInfoTypeName.Length - 1 );


      string sTypeName = TypeName;
      if( string.IsNullOrEmpty( sTypeName ) )
        return false;

      if( sTypeName.EndsWith( "&" ) )
        sTypeName = sTypeName.Substring( 0, sTypeName.Length - 1 );


      bool match;
      //ok, do a normal string comparison match first, as that cover the majority of cases
      match = string.Equals( paramInfoTypeName, sTypeName );

      //if we still don't have a match and the parameter is from a dynamic type, then build the dynamic
      //type name for comparison
      if( !match && !string.IsNullOrEmpty( TypeAssemblyName ) ) {
        var assemblyName = new AssemblyName( TypeAssemblyName );
        if( TypeResolutionHelper.IsDynamicAssembly( assemblyName ) ) {
          string typeName = TypeResolutionHelper.ConstructDynamicTypeName( assemblyName, TypeName );

          if( string.Equals( paramInfoTypeName, typeName ) )
            match = true;
        }
      }

      if( !match ) {
        //well, we still don't have a match, try to match them ignoring the version
        match = string.Equals( TypeHelper.GetVersionlessAssemblyQualifiedName( paramInfoTypeName ),
                 TypeHelper.GetVersionlessAssemblyQualifiedName( sTypeName ) );
      }

      return match;
    } // Matches()

    /// <summary>
		/// Returns true if the given ParameterPrototype matches this ParameterType.
		/// </summary>
		public bool Matches( ParameterPrototype prototype, bool isDynamic = false )
		{
			// For dynamic members, parameters are paired by ParamName instead of Position.
			// TypeName and IsThis must agree either way.
			if (isDynamic)
			{
				if (ParamName != prototype?.ParamName)
					return false;
			}
			if (!isDynamic && Position != prototype.Position)
				return false;

			if( TypeName != prototype.TypeName )
				return false;
        
			if( IsThis != prototype.IsThis )
				return false;

			return true;
		}

		/// <summary>
		/// Sets the default value for this ParameterPrototype.
		/// </summary>
		public void SetDefault( object value )
		{
		    if ( value == null )
		    {
                DefaultValue = null;
		        return;
		    }

		    // The invariant-culture string keeps the stored default the same across cultures. A
		    // null value only clears DefaultValue, and when there is no converter nothing changes.
		    TypeConverter cvtr = Descriptor.GetConverter( value.GetType() );
			if( cvtr != null )
			{
				DefaultSet = true;
				DefaultValue = cvtr.ConvertToInvariantString( value );
			}
		}

		[MemberVisibility( MemberVisibilityLevel.AlwaysHidden )]
		public bool ShouldSerializeTypeAssemblyName()
		{
			// Follows the ShouldSerialize naming pattern, so serializers that honour it write
			// TypeAssemblyName only when it is set and is not one of the three listed assembly
			// names.
			if (string.IsNullOrEmpty(TypeAssemblyName)
			    || TypeAssemblyName == "mscorlib"
			    || TypeAssemblyName == "System"
			    || TypeAssemblyName == "RaltaRix")
			{
				return false;
			}

			return true;
		}
	}
}
