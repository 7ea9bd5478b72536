/*
 * Describes a method by its return type name and an ordered collection of parameter prototypes,
 * and tests whether a reflected method fits that description. The signature is either built from
 * reflection or filled in by MethodSignatureConverter. Matches checks the return type, then the
 * parameter count, then each parameter by position through
 * ParameterPrototypeCollection.GetForPosition and ParameterPrototype.Matches. ToTypeArray turns
 * the stored type names back into Type objects.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using Newtonsoft.Json;
using RaltaRix.Utils;
using RaltaRix.Design;
using RaltaRix.Diagnostics;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Provides details about a method.
	/// </summary>
	/// <seealso cref="RaltaRix.Automation.MethodSignature"/>
	public class MethodSignature
	{
		public MethodSignature()
		{
			// The collection is created here so every instance has a non-null ParameterPrototype,
			// including one the converter fills in.
			this.ParameterPrototype = new ParameterPrototypeCollection();
		}

		/// <summary>
		/// Creates a new instance of MethodSignature based upon the given method.
		/// </summary>
		public MethodSignature( MethodBase method ) : this()
		{
			if( method is MethodInfo )
			{
				ReturnType = (( MethodInfo )method).ReturnType.FullName;
			}
			else
			{
				// Only MethodInfo has a return type, so constructors leave ReturnType empty, and
				// Matches then refuses any MethodInfo for this signature.
				ReturnType = string.Empty;
			}

			foreach( ParameterInfo info in method.GetParameters() )
			{
				this.ParameterPrototype.Add( new ParameterPrototype( info ) );
			}
		}

		[ExtendedMetadata( true )]
		public string ReturnType { get; set; }

		[ExtendedMetadata( true )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
		public ParameterPrototypeCollection ParameterPrototype { get; set; }

		public String CastReturnTypeName { get; set; }

		#region Methods

		/// <summary>
		/// Overridden. Returns the MethodSignatureConverter-processed value of this instance.
		/// </summary>
		/// <seealso cref="RaltaRix.Automation.MethodSignatureConverter"/>
		public override string ToString()
		{
			// The text has the form TypeName:Position| for each parameter, followed by the return
			// type, and ConvertFrom parses it back.
			MethodSignatureConverter cvtr = new MethodSignatureConverter();
			return cvtr.ConvertToString( this );
		}

		/// <summary>
		/// Returns an array of Type objects representing the parameter types
		/// of this signature.
		/// </summary>
		public Type[] ToTypeArray( IServiceProvider serviceProvider )
		{
			if( this.ParameterPrototype != null && this.ParameterPrototype.Count > 0 )
			{
				ITypeResolutionService typeResolutionService = null;
				if( serviceProvider != null )
					typeResolutionService = serviceProvider.GetService( typeof( ITypeResolutionService ) ) as ITypeResolutionService;
		
				System.Collections.Generic.List<Type> types = new System.Collections.Generic.List<Type>();
				foreach ( ParameterPrototype prototype in this.ParameterPrototype )
				{
					try
					{
						// A resolution service from the provider is preferred, and Type.GetType is
						// used only without one. Names that resolve to null are skipped, so the
						// array can be shorter than the parameter count.
						if ( typeResolutionService != null )
						{
							Type resolvedType = typeResolutionService.GetType( prototype.TypeName, false );
							if ( resolvedType != null )
								types.Add ( resolvedType );
						}
						else
						{
							Type resolvedType = Type.GetType( prototype.TypeName, false );
							if ( resolvedType != null )
								types.Add( resolvedType );
						}
					}
					catch( Exception x )
					{
						// A failure on one parameter is published and that parameter is dropped,
						// and the loop carries on with the rest.
						Diagnostic.PublishException( x, null );
					}
				}

				return types.ToArray();
			}

			return Type.EmptyTypes;
		}

		/// <summary>
		/// Returns true if the given MethodInfo matches this MethodSignature.
		/// </summary>
		/// <see cref="RaltaRix.Automation.ParameterPrototype.Matches(ParameterInfo)"/>
		public bool Matches( MethodBase method )
		{
			if ( method is MethodInfo )
			{
				if ( ReturnType == string.Empty )
				{
					return false;
				}

				string typeName = (( MethodInfo )method).ReturnType.FullName;
                // The return type passes if the full names are equal, or if both are equal after
                // GetVersionlessAssemblyQualifiedName.
                if ( !String.Equals( typeName, ReturnType ) && !String.Equals( Utils.TypeHelper.GetVersionlessAssemblyQualifiedName( typeName ), Utils.TypeHelper.GetVersionlessAssemblyQualifiedName( ReturnType ) ) )
					return false;
			}

			// The counts must agree first. Then each reflected parameter is looked up by its
			// Position, and a missing or non-matching prototype ends the loop with false.
			if ( method.GetParameters().Length != this.ParameterPrototype.Count)
			{
				return false;
			}

			bool mismatchFound = false;
			foreach( ParameterInfo info in method.GetParameters() )
			{
				ParameterPrototype paramPrototype = this.ParameterPrototype.GetForPosition( info.Position );
				if( paramPrototype == null )
				{
					mismatchFound = true;
					break;
				}

				if ( !paramPrototype.Matches( info ) )
				{
					mismatchFound = true;
					break;
				}
			}

			if( mismatchFound )
			{
				return false;
			}

			return true;
		}

		#endregion
	}
}
