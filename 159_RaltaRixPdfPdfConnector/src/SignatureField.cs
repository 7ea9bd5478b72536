/*
 * Reads a PDF signature form field's state and metadata through the attached connector: whether it
 * is signed, and the signer's reason, location, date and name. Every metadata getter follows the
 * same path: it requires a connector, fetches the field dictionary with GetSignatureField, follows
 * its "/V" reference to the signature dictionary and reads one key from it. IsCreated is the one
 * member that tolerates a missing connector or field and reports that as false instead of
 * throwing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Pdf.PdfConnector
{
   [ToolboxBitmap(typeof(TextBox))]
   [DesignerCategory("Code")]
   [ToolboxItem(false)]
   [DefaultConnectableMember("Signed", MemberTypes.Property)]
   public class SignatureField : FormField
   {
      /// <summary>
      /// Parameterless constructor leaves all state to the FormField base, so a connector must be
      /// attached before any metadata getter is read.
      /// </summary>
      public SignatureField()
      {

      }

      public SignatureField( string fieldName, int pageNumber, float left, float right, float top, float bottom )
         : base( fieldName, pageNumber, left, right, top, bottom )
      {
      }

      /// <summary>
      /// Copy constructor; the base copies the field's definition, and this class adds no state of
      /// its own.
      /// </summary>
      public SignatureField( SignatureField signatureField )
         : base( signatureField )
      {
      }

      #region "Metadata - Not Browsable, Connectable, Not Serialized, Not User Settable"
      [Description( "Whether the document is signed or not." )]
      [MemberVisibility( MemberVisibilityLevel.Private )]
      [Browsable(false)]
      public bool Signed
      {
         get
         {
            // All metadata getters throw rather than return defaults when no connector is
            // attached, so callers can tell "unsigned" from "not loaded".
            if( this.Connector == null )
            {
               throw new DocumentTypeValueNotCreatedException( this );
            }

            // The signature value lives behind the field's "/V" entry as an indirect reference,
            // and a missing entry means the field was never signed.
            PdfReference valueReference = (PdfReference)this.Connector.GetSignatureField( this, true ).Elements[ "/V" ];
            if( valueReference == null )
            {
               return false;
            }

            // Signed is true only when the reference resolves to a dictionary, so a "/V" that
            // points at nothing still counts as unsigned.
            PdfDictionary signature = (PdfDictionary)valueReference.Value;
            return( signature != null );
         }
      }

      [Description( "Reason for signing." )]
      [MemberVisibility( MemberVisibilityLevel.Private )]
      [Browsable(false)]
      public string Reason
      {
         get
         {
            if( this.Connector == null )
            {
               throw new DocumentTypeValueNotCreatedException( this );
            }

            // Same lookup as Signed; an unsigned field yields an empty string instead of null or
            // an exception.
            PdfReference valueReference = (PdfReference)this.Connector.GetSignatureField( this, true ).Elements[ "/V" ];
            if( valueReference == null )
            {
               return string.Empty;
            }

            PdfDictionary signature = (PdfDictionary)valueReference.Value;
            if( signature == null )
            {
               return string.Empty;
            }

            return signature.Elements.GetString( "/Reason" );
         }
      }

      [Description( "Location of signing." )]
      [MemberVisibility( MemberVisibilityLevel.Private )]
      [Browsable(false)]
      public string Location
      {
         get
         {
            if( this.Connector == null )
            {
               throw new DocumentTypeValueNotCreatedException( this );
            }

            // Same "/V" lookup as Reason, reading "/Location" instead.
            PdfReference valueReference = (PdfReference)this.Connector.GetSignatureField( this, true ).Elements[ "/V" ];
            if( valueReference == null )
            {
               return string.Empty;
            }

            PdfDictionary signature = (PdfDictionary)valueReference.Value;
            if( signature == null )
            {
               return string.Empty;
            }

            return signature.Elements.GetString( "/Location" );
         }
      }

      [Description( "Date of signing." )]
      [MemberVisibility( MemberVisibilityLevel.Private )]
      [Browsable(false)]
      public string Date
      {
         get
         {
            if( this.Connector == null )
            {
               throw new DocumentTypeValueNotCreatedException( this );
            }

            // Same "/V" lookup as Reason; the "/M" value is then parsed by fixed character
            // positions rather than by a date parser.
            PdfReference valueReference = (PdfReference)this.Connector.GetSignatureField( this, true ).Elements[ "/V" ];
            if( valueReference == null )
            {
               return string.Empty;
            }

            PdfDictionary signature = (PdfDictionary)valueReference.Value;
            if( signature == null )
            {
               return string.Empty;
            }

            // convert the fields to a valid .NET representation
            // format is "D:20060615145446-05'00'"
            string encodedDateTime = signature.Elements.GetString( "/M" ).Substring( 2 );
            // After the two-character prefix is removed, indices 0-3 hold the year and each
            // following pair holds month, day, hour, minute and second, ending at index 13.
            int year = Int32.Parse( encodedDateTime.Substring( 0, 4 ) );
            int month = Int32.Parse( encodedDateTime.Substring( 4, 2 ) );
            int day = Int32.Parse( encodedDateTime.Substring( 6, 2 ) );
            int hour = Int32.Parse( encodedDateTime.Substring( 8, 2 ) );
            int minute = Int32.Parse( encodedDateTime.Substring( 10, 2 ) );
            int second = Int32.Parse( encodedDateTime.Substring( 12, 2 ) );
            // Index 14 holds the sign of the time-zone offset; a 14-character string has no
            // offset, so "Z" is used and the offset stays zero.
            string timeZoneAdjustHourString = encodedDateTime.Length > 14 ? encodedDateTime.Substring( 14, 1 ) : "Z";
            // Index 17 is a separator, so offset hours come from 15-16 and offset minutes from
            // 18-19; a string shorter than 17 characters keeps zero hours even when a sign is
            // present.
            int timeZoneAdjustHours = encodedDateTime.Length >= 17 ? Int32.Parse( encodedDateTime.Substring( 15, 2 ) ) : 0;

            // negate for negative timezones
            if( timeZoneAdjustHourString == "-" )
            {
               // Only the hours are negated, so an offset written as -05'00' gives -5 hours and 0
               // minutes.
               timeZoneAdjustHours = -timeZoneAdjustHours;
            }

            int timeZoneAdjustMinutes = encodedDateTime.Length >= 20 ? Int32.Parse( encodedDateTime.Substring( 18, 2 ) ) : 0;
            TimeSpan offset = new TimeSpan( timeZoneAdjustHours, timeZoneAdjustMinutes, 0 );

            // The result is returned as a string in DateTimeOffset's default, culture-dependent
            // format, not in the PDF's own form.
            DateTimeOffset dateFound = new DateTimeOffset( year, month, day, hour, minute, second, offset );
            return dateFound.ToString();
         }
      }

      [Description( "Name of the signature field." )]
      [MemberVisibility( MemberVisibilityLevel.Private )]
      [Browsable(false)]
      public string Name
      {
         get
         {
            if( this.Connector == null )
            {
               throw new DocumentTypeValueNotCreatedException( this );
            }

            PdfReference valueReference = (PdfReference)this.Connector.GetSignatureField( this, true ).Elements[ "/V" ];
            if( valueReference == null )
            {
               return string.Empty;
            }

            // Same "/V" lookup as Reason, reading "/Name".
            PdfDictionary signature = (PdfDictionary)valueReference.Value;
            if( signature == null )
            {
               return string.Empty;
            }

            return signature.Elements.GetString( "/Name" );
         }
      }
      #endregion // Metadata

	  #region "Implemented Methods from the FormField base class"

	  [Description( "Returns a bool if the form field has been created." )]
	  [MemberVisibility( MemberVisibilityLevel.Private )]
	  [Browsable( false )]
	  public override bool IsCreated
	  {
		 get
		 {
			if( this.Connector == null )
			{
			   return false;
			}
			// Unlike the metadata getters, this passes false to GetSignatureField, and it reports
			// a missing connector as false instead of throwing.
			return( this.Connector.GetSignatureField( this, false ) != null );
		 }
	  }

	  #endregion // Implemented Methods from the FormField base class
   }
}
