/*
 * Gets and sets a PDF form text field's value through Syncfusion's loaded text-box field, reached
 * via the connector. Every Syncfusion access is bracketed by SyncFusionStart and then
 * SyncFusionReset, or SyncFusionEnd after a write, on every path that follows the start, including
 * the error paths. Writes first pass ValidateCanModify and finish with MarkDirty.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Serialization;
using Syncfusion.Pdf.Parsing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Pdf.PdfConnector
{
   [ToolboxBitmap(typeof(TextBox))]
   [DesignerCategory("Code")]
   [ToolboxItem(false)]
   [DefaultConnectableMember("Text", MemberTypes.Property)]
   public class TextField : FormField
   {
      public TextField()
      {

      }

      public TextField( string fieldName, int pageNumber, float left, float right, float top, float bottom )
         : base( fieldName, pageNumber, left, right, top, bottom )
      {
      }

      public TextField( TextField textField )
         : base( textField )
      {
      }

      #region "Metadata - Connectable, Not Serialized, Not User Settable"
      [Description("Text of the text field.")]
      [MemberVisibility( MemberVisibilityLevel.Private )]
      [Browsable( false )]
      [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
      public string Text
      {
         get
         {
            if( this.Connector == null )
            {
               // The getter and setter both throw when no connector is attached; only IsCreated
               // reports that as false.
               throw new DocumentTypeValueNotCreatedException( this );
            }
            this.Connector.SyncFusionStart();
            PdfLoadedTextBoxField @field = this.Connector.GetLoadedTextField( this, true );
            if( @field == null )
            {
               // Reset runs before the throw so that no path leaves the Syncfusion session
               // started.
               this.Connector.SyncFusionReset();
               throw new System.ApplicationException( "Unable to find text field with name '" + FieldName + "' in PDF form" );
            }
            // The text is copied out before the reset, and no field object is used after it.
            string valueVal = @field.Text;
            this.Connector.SyncFusionReset();
            return( valueVal );
         }
         set
         {
            if( this.Connector == null )
            {
               throw new DocumentTypeValueNotCreatedException( this );
            }
            // Permission is checked before SyncFusionStart, so a rejected write never opens a
            // session.
            Connector.ValidateCanModify( this );
            this.Connector.SyncFusionStart();
            PdfLoadedTextBoxField @field = this.Connector.GetLoadedTextField( this, true );
            if( @field == null )
            {
               this.Connector.SyncFusionReset();
               throw new System.ApplicationException( "Unable to find text field with name '" + FieldName + "' in PDF form" );
            }
            @field.Text = value;
            // A successful write closes with SyncFusionEnd rather than Reset, and MarkDirty is
            // called only after the text is set.
            this.Connector.SyncFusionEnd();
            this.Connector.MarkDirty();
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
            this.Connector.SyncFusionStart();
            // Existence is checked with GetTextField and false, not the GetLoadedTextField lookup
            // used by Text, still inside a Start/Reset pair.
            bool exists = ( this.Connector.GetTextField( this, false ) != null );
            this.Connector.SyncFusionReset();
            return( exists );
		 }
	  }
	  #endregion // Implemented Methods from the FormField base class
   }
}
