/*
 * Exposes a PDF link annotation as a form field whose Url property reads the link target from the
 * loaded PDF on every access. The annotation is found through the connector by the field's
 * PageNumber together with an index taken from the segment the field was built from. Both must
 * still match the current PDF for Url and IsCreated to succeed.
 */
#region --- Using directives ---

using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using RaltaRix.Messaging;
using RaltaRix.TypeManagement;
using RaltaRix.Design;
using System.Windows.Forms;
using RaltaRix.Utils;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Pdf;
using RaltaRix.Serialization;

#endregion //--- Using directives ---

namespace RaltaRix.Pdf.PdfConnector
{
	/// <summary>
	/// LinkField
	/// </summary>
	[ToolboxBitmap(typeof(LinkLabel))]
	[DesignerCategory("Code")]
	[DefaultConnectableMember("Url", System.Reflection.MemberTypes.Property)]
	[ToolboxItem(false)]
	public class LinkField : FormField
	{
		#region --- Construct and Destruct ---
		/// <summary>
		/// Constructs a LinkField instance.
		/// </summary>
		public LinkField()
		{

		}


		/// <summary>
		/// Constructs a LinkField instance from a LinkField segment.
		/// </summary>
		/// <param name="segment">A LinkField segment.</param>
		public LinkField(PdfSegment segment) : base(segment)
		{
			// The segment number becomes the lookup index passed to GetLinkField; a field built
			// with the default constructor keeps index 0.
			Index = segment.SegmentNumber;
		}

		/// <summary>
		/// Constructs a LinkField instance, passing in an existing LinkField to copy.
		/// </summary>
		/// <param name="linkField">LinkField to copy.</param>
		public LinkField(LinkField linkField) : base(linkField)
		{
			Index = linkField.Index;
		}
		#endregion

		private int Index { get; }

		#region --- Properties ---
		/// <summary>
		/// URL of the link field.
		/// </summary>
		[Description("URL of the link field.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[Browsable(false)]
		public string Url
		{
			get
			{
				if (Connector == null)
					throw new DocumentTypeValueNotCreatedException(this);
				// A missing connector and a missing annotation both throw rather than return
				// empty, so callers can tell an absent field from a link without a target.
				PdfAnnotation annotation = Connector.GetLinkField(PageNumber, Index);
				if (annotation == null)
					throw new DocumentTypeValueNotCreatedException(this);
				// /A is the link's action dictionary and /URI its target; a link with no /A entry
				// yields an empty string.
				PdfDictionary pdfDictionary = annotation.BaseAnnotation.Elements.GetDictionary("/A");
				if (pdfDictionary == null)
					return string.Empty;
				return pdfDictionary.Elements.GetString("/URI");
			}
		}

		/// <summary>
		///  Returns a bool if the form field has been created.
		/// </summary>
		[Description("Returns a bool if the form field has been created.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[Browsable(false)]
		public override bool IsCreated 
		{ 
			get
			{
				// Unlike Url, this reports false rather than throwing when the field is not
				// detected for the current document type.
				if (!IsDetectedDocumentTypeValue)
					return false;
				return Connector.GetLinkField(PageNumber, Index)!=null;
			}
		}
		#endregion
	}
}
