/*
 * Converts a MethodSignature to and from a single string, so a signature can be stored as text and
 * rebuilt later. Only string is accepted as the source or destination type.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace RaltaRix.Automation
{
	public class MethodSignatureConverter : TypeConverter
	{
		#region Methods

		/// <summary>
		/// Overridden. Indicates whether or not this converter can convert
		/// from the given source type.
		/// </summary>
		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			if ( sourceType == typeof( string ) )
				return true;

			return false;
		}

		/// <summary>
		/// Overridden. Indicates whether or not this converter can convert
		/// to the given destination type.
		/// </summary>
		public override bool CanConvertTo( ITypeDescriptorContext context, Type destinationType )
		{
			if ( destinationType == typeof( string ) )
				return true;

			return false;
		}

		/// <summary>
		/// Overridden. Convert from MethodSignature to string.
		/// </summary>
		public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
		{
			if ( destinationType != typeof( string ) )
				return base.ConvertTo( context, culture, value, destinationType );

			MethodSignature sig = value as MethodSignature;
			if ( sig == null )
				throw new InvalidCastException( "Object is not of type MethodSignature." );

			// For parameters System.String at 0 and System.Int32 at 1 returning System.Void, the
			// text is System.String:0|System.Int32:1|System.Void. With no parameters it is just
			// the return type.
			string signatureText = "";
			foreach ( ParameterPrototype prototype in sig.ParameterPrototype )
			{
				signatureText += string.Format( "{0}:{1}|", prototype.TypeName, prototype.Position );
			}

			signatureText += sig.ReturnType;
			return signatureText;
		}

		/// <summary>
		/// Overridden. Convert from string to MethodSignature.
		/// </summary>
		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
		{
			if ( !( value is string ) )
				return base.ConvertFrom( context, culture, value );

			MethodSignature sig = new MethodSignature();

			string splitParametersBy;
			// A comma separates segments only when the text has a comma but no comma followed by a
			// space. Text containing ", " is therefore split on the bar.
			if ( value.ToString().Contains( "," ) && !value.ToString().Contains( ", " ) )
				splitParametersBy = ",";
			else
				splitParametersBy = "|";

			string[] typenames = value.ToString().Split( splitParametersBy.ToCharArray() );

			// Every segment but the last is a parameter, and the last is the return type. For
			// System.String:0|System.Void only one prototype is built, with TypeName System.String
			// and Position 0.
			for( int x=0; x<( typenames.Length - 1 ); x++ )
			{
				string[] segmented = typenames[x].Split( ':' );
				ParameterPrototype proto = new ParameterPrototype();
				proto.TypeName = segmented[0];
				// With two parts the second is the position; otherwise the third is read. Only
				// TypeName and Position are set, so the other prototype fields keep their
				// defaults.
				if (segmented.Length == 2)
				{
					proto.Position = Convert.ToInt16( segmented[1] );
				}
				else
				{
					proto.Position = Convert.ToInt16( segmented[2] );
				}
				sig.ParameterPrototype.Add( proto );
			}
			sig.ReturnType = typenames[typenames.Length-1];

			return sig;
		}
		#endregion
	}
}
