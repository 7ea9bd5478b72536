/*
 * Defines a document type value that finds a piece of text in the loaded PDF and uses that text's
 * bounding box as the origin of a value area. GetPromptPdfItem performs the search, optionally
 * narrowed by a page context segment from GetPageContextPdfItem. UpdatePosition then stores the
 * found page and box. GetValueStart picks an anchor point on that box, and GetValueRect offsets
 * and sizes the area from it using the Search settings scaled by the document type. The stored
 * PageNumber, Left, Right, Top and Bottom are shared state: GetValueRect(false) overwrites them
 * before GetValueStart reads them.
 */
#region --- Using directives ---

using System;
using System.ComponentModel;
using RaltaRix.Utils;
using RaltaRix.TypeManagement;
using RaltaRix.Serialization;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Annotations;
using PdfSharp.Drawing;
using RaltaRix.Messaging;
#endregion //--- Using directives ---

namespace RaltaRix.Pdf.PdfConnector
{
	/// <summary>
	/// Landmark is used to locate the origin point for retrieving Field values.  The 
	/// landmark is found by searching for its text in the PDF, optionally limited by a 
	/// page context text, and values are located relative to the found text.
	/// </summary>
	public class Landmark : DocumentTypeValue
	{
		/// <summary>
		/// Construct a new Landmark instance.
		/// </summary>
		public Landmark()
		{
			// A new landmark starts as a fixed value; the copy constructor and CopyTo instead
			// carry the flag over from the source.
			IsFixedValue = true;
		}

		/// <summary>
		/// Constructs a Landmark instance copying the landmark information passed in.
		/// </summary>
		/// <param name="landmark">The Landmark to copy</param>
		public Landmark(Landmark landmark)
		{
			DeleteWarning = landmark.DeleteWarning;
			SearchText = landmark.SearchText;
			MatchingStrategy = landmark.MatchingStrategy;
			PageContextText = landmark.PageContextText;
			PageContextPageNumber = landmark.PageContextPageNumber;
			PageContextStartPage = landmark.PageContextStartPage;
			PageContextOccurrence = landmark.PageContextOccurrence;
			ValueAlignment = landmark.ValueAlignment;
			SearchX = landmark.SearchX;
			SearchY = landmark.SearchY;
			SearchWidth = landmark.SearchWidth;
			SearchHeight = landmark.SearchHeight;
			WhitespaceStart = landmark.WhitespaceStart;
			WhitespaceEnd = landmark.WhitespaceEnd;
			WhitespaceBetweenLines = landmark.WhitespaceBetweenLines;
			ValueSearchPosition = landmark.ValueSearchPosition;
			ValueOrientation = landmark.ValueOrientation;
			PageNumber = landmark.PageNumber;
			Occurrence = landmark.Occurrence;
			Left = landmark.Left;
			Right = landmark.Right;
			Bottom = landmark.Bottom;
			Top = landmark.Top;
			IsFixedValue = landmark.IsFixedValue;
			ForRedaction = landmark.ForRedaction;

			// When the source landmark is sited, the site's name takes precedence over its stored
			// FriendlyName.
			if (landmark.Site == null)
			{
				FriendlyName = landmark.FriendlyName;
			}
			else
			{
				FriendlyName = landmark.Site.Name;
			}
		}

		/// <summary>
		/// The PDF page and position of this Landmark.  This method returns the 
		/// page number and coordinates of the landmark search position.
		/// </summary>
		/// <param name="pageNumber">Page number where the landmark is located.</param>
		/// <param name="position">Position where the landmark is located in the PDF page.</param>
		protected override void GetAnnotationPosition(out int pageNumber, out Position position)
		{
			// GetValueRect(false) searches the current PDF again and stores the found item through
			// UpdatePosition, so PageNumber must be read afterwards to match the returned area. If
			// the text is not found, position is null and PageNumber keeps its previous value.
			position = GetValueRect(false);
			pageNumber = PageNumber;
		}

		#region --- Public Methods ---
		/// <summary>
		/// Copies this object into the passed in Landmark.
		/// </summary>
		/// <param name="destination">The destination Landmark.</param>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual void CopyTo(Landmark destination)
		{
			// Copies the same search, context, offset, whitespace and stored-position settings as
			// the copy constructor, but takes FriendlyName directly rather than from a site.
			destination.DeleteWarning = DeleteWarning;
			destination.SearchText = SearchText;
			destination.MatchingStrategy = MatchingStrategy;
			destination.PageContextText = PageContextText;
			destination.PageContextPageNumber = PageContextPageNumber;
			destination.PageContextStartPage = PageContextStartPage;
			destination.PageContextOccurrence = PageContextOccurrence;
			destination.ValueAlignment = ValueAlignment;
			destination.SearchX = SearchX;
			destination.SearchY = SearchY;
			destination.SearchWidth = SearchWidth;
			destination.SearchHeight = SearchHeight;
			destination.WhitespaceStart = WhitespaceStart;
			destination.WhitespaceEnd = WhitespaceEnd;
			destination.WhitespaceBetweenLines = WhitespaceBetweenLines;
			destination.ValueSearchPosition = ValueSearchPosition;
			destination.ValueOrientation = ValueOrientation;
			destination.Occurrence = Occurrence;
			destination.FriendlyName = FriendlyName;
			destination.PageNumber = PageNumber;
			destination.Left = Left;
			destination.Right = Right;
			destination.Bottom = Bottom;
			destination.Top = Top;
			destination.IsFixedValue = IsFixedValue;
			destination.ForRedaction = ForRedaction;
		}

		/// <summary>
		/// The PDF page position of the value area of this Landmark.
		/// </summary>
		/// <param name="useStoredValues">
		/// If true, the stored position is used with a scale of 1, 1; otherwise the position 
		/// is updated from the current PDF and the document type's scale is used.
		/// </param>
		/// <returns>
		/// The value area position, or null if the document type, the connector or the 
		/// landmark text cannot be found.
		/// </returns>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public Position GetValueRect(bool useStoredValues)
		{
			float clarificationFactorX;
			float clarificationFactorY;
			// With stored values the saved box is used as it is and offsets are not scaled, so no
			// connector or PDF is needed.
			if (useStoredValues)
			{
				clarificationFactorX = 1;
				clarificationFactorY = 1;
			}
			else
			{
				DocumentType documentType = Parent as DocumentType;
				if (documentType == null)
				{
					return null;
				}

				PdfConnector connector = documentType.Parent as PdfConnector;
				if (connector == null)
				{
					return null;
				}

				// Finding the landmark text again refreshes the stored page and box through
				// UpdatePosition; when it is not found, null is returned before anything is
				// overwritten.
				IPdfItem item = GetPromptPdfItem(connector);
				if (item == null)
				{
					return null;
				}
				UpdatePosition(item);

				clarificationFactorX = documentType.XScale;
				clarificationFactorY = documentType.YScale;
			}

			float x;
			float y;
			// The return value is not checked: if the stored box has no width or height, the start
			// is (0, 0) and the area is placed relative to that point.
			GetValueStart(out x, out y);

			// Example with scale 1: a box with Left 100, Right 200, Bottom 40, Top 60 and left
			// alignment gives a start of (100, 50). SearchX 10, SearchY 5, SearchWidth 80 and
			// SearchHeight 20 then give left 110, bottom 45, right 190 and top 25. Because SearchY
			// and SearchHeight are subtracted, top ends up numerically smaller than bottom.
			float left = x + SearchX * clarificationFactorX;
			float bottom = y - SearchY * clarificationFactorY;
			float right = left + SearchWidth * clarificationFactorX;
			float top = bottom - SearchHeight * clarificationFactorY;

			return new Position(left, top, right, bottom);
		}

		/// <summary>
		/// Gets the values representing the starting point for finding values relative to 
		/// this landmark.
		/// </summary>
		/// <param name="startX">The value representing horizontal starting point.</param>
		/// <param name="startY">The value representing vertical starting point.</param>
		/// <returns>True if the values are successfully retrieved; otherwise, false.</returns>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public bool GetValueStart(out float startX, out float startY)
		{
			// A box with zero or negative width or height counts as having no start point. This
			// includes the all-zero box that UpdatePosition stores when nothing is found.
			if (Right - Left <= 0 || Top - Bottom <= 0)
			{
				startX = 0;
				startY = 0;
				return false;
			}

			// The vertical start is always the middle of the box, so Top 60 and Bottom 40 give 50.
			// Only the horizontal start follows ValueAlignment, and any value other than Center or
			// Right uses the left edge.
			startY = Top - (Top - Bottom) / 2;
			switch (ValueAlignment)
			{
				case LandmarkValueAlignment.Center:
					startX = Left + (Right - Left) / 2;
					break;
				case LandmarkValueAlignment.Right:
					startX = Right;
					break;
				default:
					startX = Left;
					break;
			}

			return true;
		}

		/// <summary>
		/// Retreives the IPdfItem associated to this Landmark.
		/// </summary>
		/// <param name="connector">The connector containing this landmark.</param>
		/// <returns>The IPdfItem representing this landmark, or null if it cannot be found.</returns>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public IPdfItem GetPromptPdfItem(PdfConnector connector)
		{
			if (connector == null)
			{
				return null;
			}

			PdfSegment[] segments;
			// Without a page context, the landmark text is searched on every page from 1 to
			// PageCount using the landmark's own matching strategy.
			if (String.IsNullOrEmpty(PageContextText))
			{
				if (!connector.FindSegments(SearchText, 1, connector.PageCount, MatchingStrategy, out segments))
				{
					return null;
				}
			}
			else
			{
				// With a page context, the context text must be found first and the landmark
				// search is then made relative to that segment; if the context is missing, there
				// is no landmark.
				PdfSegment contextItem = GetPageContextPdfItem(connector);

				if (contextItem == null)
				{
					return null;
				}

				if (!connector.FindSegments(SearchText, contextItem, MatchingStrategy, out segments))
				{
					return null;
				}
			}

			// Occurrence is 1-based: with three matches, Occurrence 3 returns the last one, while
			// 0 or 4 return null.
			if (Occurrence <= 0 || Occurrence > segments.Length)
			{
				return null;
			}

			return segments[Occurrence - 1];
		}

		/// <summary>Retrieves the page context pdf item, if any.</summary>
		/// <param name="connector">The connector to search in.</param>
		/// <returns>The text found on the page context.</returns>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public PdfSegment GetPageContextPdfItem(PdfConnector connector)
		{
			if (connector == null)
			{
				return null;
			}

			// The context search runs from PageContextStartPage to the last page; a start page
			// outside 1 to the page count yields null without searching.
			if (PageContextStartPage <= 0 || PageContextStartPage > connector.Pages.Length)
			{
				return null;
			}

			PdfSegment[] segments;
			// The context text is always matched with Contains, whatever MatchingStrategy the
			// landmark itself uses.
			if (!connector.FindSegments(PageContextText, PageContextStartPage, connector.Pages.Length, MatchingStrategy.Contains, out segments))
			{
				return null;
			}

			// PageContextOccurrence is 1-based in the same way as Occurrence.
			if (PageContextOccurrence <= 0 || PageContextOccurrence > segments.Length)
			{
				return null;
			}

			return segments[PageContextOccurrence - 1];
		}
		#endregion

		/// <summary>
		/// Returns a Boolean value that indicates whether this Landmark is created.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual bool GetIsCreated(bool documentTypeMatters)
		{
			// When the document type matters, a value not detected for the current document type
			// is reported as not created, and no search is made.
			if(documentTypeMatters && !IsDetectedDocumentTypeValue)
				return false;
			PdfConnector connector = Connector;
			if (connector == null)
			{
				return false;
			}

			DocumentType documentType = Parent as DocumentType;
			if (documentType == null)
			{
				return false;
			}

			// Runs the full landmark search on every call, so the result reflects the currently
			// loaded PDF, but the found position is not stored.
			if (GetPromptPdfItem(connector) == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>Updates the page context position from the given item.</summary>
		/// <param name="item">The item.</param>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public void UpdatePageContextPosition(IPdfItem item)
		{
			// A null item resets the context to page 1 with an all-zero box, the same cleared
			// state UpdatePosition uses.
			if (item == null)
			{
				// Unset the position
				PageContextPageNumber = 1;
				PageContextLeft = 0;
				PageContextRight = 0;
				PageContextBottom = 0;
				PageContextTop = 0;
			}
			else
			{
				PageContextPageNumber = item.PageNumber;
				PageContextLeft = item.Left;
				PageContextRight = item.Right;
				PageContextBottom = item.Bottom;
				PageContextTop = item.Top;
			}
		}

		/// <summary>Updates the position from the given item.</summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public void UpdatePosition(IPdfItem item)
		{
			// An all-zero box makes GetValueStart report no start point until a later search finds
			// the text again.
			if (item == null)
			{
				// Unset the position
				PageNumber = 1;
				Left = 0;
				Right = 0;
				Bottom = 0;
				Top = 0;
			}
			else
			{
				PageNumber = item.PageNumber;
				Left = item.Left;
				Right = item.Right;
				Bottom = item.Bottom;
				Top = item.Top;
			}
		}
		#region -- Properties --

		/// <summary>
		/// Returns a Boolean value that indicates whether this Landmark is created.
		/// </summary>
		/// <value>If True, this Landmark has been created.</value>
		[Description("True if this Landmark exists in the current Pdf.")]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public override bool IsCreated
		{
			get
			{
				// Passes true, so a landmark outside the detected document type is reported as not
				// created; every read runs a search of the current PDF.
				return GetIsCreated(true);
			}
		}

		/// <summary>
		/// Gets or sets the text for which to search.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public string SearchText { get; set;}

		/// <summary>
		/// Gets or sets the matching strategy to use for the search text.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public MatchingStrategy MatchingStrategy { get; set; }

		/// <summary>
		/// Gets or sets the occurrence number.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public int Occurrence { get; set; }

		/// <summary>
		/// Gets or sets the text for which to search to limit the scope of 
		/// the Landmark Search Text
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public string PageContextText { get; set; }

		/// <summary>
		/// Gets or sets the start page for the page context.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public int PageContextStartPage { get; set; }

		/// <summary>
		/// Gets or sets the page number for the page context search.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public int PageContextPageNumber { get; set; }

		/// <summary>
		/// Gets or sets the occurrence number for the page context search.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public int PageContextOccurrence { get; set; }

		/// <summary>Gets or sets the left coordinate of the page context text.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public float PageContextLeft { get; set; }

		/// <summary>Gets or sets the right coordinate of the page context text.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public float PageContextRight { get; set; }

		/// <summary>Gets or sets the top coordinate of the page context text.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public float PageContextTop { get; set; }

		/// <summary>Gets or sets the bottom coordinate of the page context text.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public float PageContextBottom { get; set; }

		/// <summary>Gets or sets a value determining whether this landmark has a fixed value.</summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual bool IsFixedValue { get; set; }

		/// <summary>Gets or sets a value determining whether this landmark is for redaction.</summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual bool ForRedaction { get; set; }

		/// <summary>
		/// Gets or sets the horizontal offset from the search text.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public int SearchX { get; set; }

		/// <summary>
		/// Gets or sets the vertical offset from the search text.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public int SearchY { get; set; }

		/// <summary>
		/// Gets or sets the width of the search area.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public int SearchWidth { get; set; }

		/// <summary>
		/// Gets or sets the height of the search area.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public int SearchHeight { get; set; }

		/// <summary>
		/// Gets or sets the alignment value.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public LandmarkValueAlignment ValueAlignment { get; set; }

		/// <summary>
		/// Gets the type of value to find.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public ValueType ValueType
		{
			get
			{
				// Optical mark landmarks are told apart by runtime type; every other landmark,
				// including other subclasses, reports Text.
				if (this is OmrLandmark)
					return ValueType.OpticalMark;
				return ValueType.Text;
			}
		}

		/// <summary>
		/// Gets or sets the search position to be used for finding the value.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public SearchPosition ValueSearchPosition { get; set; }

		/// <summary>
		/// Gets or sets the search orientation to be used for finding the value.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public SearchOrientation ValueOrientation { get; set; }

		/// <summary>
		/// Gets or sets the space to remove from the found value at the beginning of a line.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public int WhitespaceStart { get; set; }

		/// <summary>
		/// Gets or sets the space to remove from the found value at the end of a line.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public int WhitespaceEnd { get; set; }

		/// <summary>
		/// Gets or sets the space to remove from the found value between lines.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public int WhitespaceBetweenLines { get; set; }

		/// <summary>
		/// Returns the value of this landmark. A landmark itself has no value.
		/// </summary>
		/// <value>The value.</value>
		[Browsable(false)]
		[Description("The value retrieved from the pdf")]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public virtual object Value
		{
			get
			{
				// Always null here; only an override can supply a value.
				return null;
			}
		}
		#endregion -- Properties --

	}
}
