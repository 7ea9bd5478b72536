/*
 * Holds a search text, a matching strategy, a display name and the page rectangle of where that
 * text was last found. GetPdfItem searches the whole document through the connector and returns
 * the first match, and UpdatePosition stores that match's page and bounds, or resets them when
 * there is no match. Instances are serializable and copied field by field, so any new property
 * must be added to the copy constructor and to CopyTo.
 */
using System;
using System.Drawing.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Pdf.PdfConnector
{
    [Serializable]
    public class TextIdentifier : IDocumentTypeItem
    { 
        #region Properties

        public string SearchText
        {
            get;
            set;
        }

        public MatchingStrategy MatchingStrategy
        {
            get;
            set;
        }

        public int PageNumber
        {
            get;
            set;
        }

        public float Left
        {
            get;
            set;
        }

        public float Right
        {
            get;
            set;
        }

        public float Top
        {
            get;
            set;
        }

        public float Bottom
        {
            get;
            set;
        }

        public string FriendlyName
        {
            get;
            set;
        }

        /// <summary>
        /// Returns FriendlyName for display, which is null after the parameterless constructor
        /// until it is set.
        /// </summary>
        public override string ToString()
        {
            return FriendlyName;
        }

        #endregion // Properties

        #region Constructors

        public TextIdentifier()
        {
        }

        /// <summary>
        /// pdfItem must not be null, because its page and bounds are read directly; use
        /// UpdatePosition to handle a missing item.
        /// </summary>
        public TextIdentifier( string friendlyName, string text, MatchingStrategy matchingStrategy, IPdfItem pdfItem)
        {
            FriendlyName = friendlyName;
            SearchText = text;
            MatchingStrategy = matchingStrategy;
            PageNumber = pdfItem.PageNumber;
            Left = pdfItem.Left;
            Right = pdfItem.Right;
            Bottom = pdfItem.Bottom;
            Top = pdfItem.Top;
        }

        public TextIdentifier( TextIdentifier textIdentifier )
        {
            FriendlyName = textIdentifier.FriendlyName;
            SearchText = textIdentifier.SearchText;
            MatchingStrategy = textIdentifier.MatchingStrategy;
            PageNumber = textIdentifier.PageNumber;
            Left = textIdentifier.Left;
            Right = textIdentifier.Right;
            Bottom = textIdentifier.Bottom;
            Top = textIdentifier.Top;
        }

        #endregion //  Constructors

        #region Public Methods

        /// <summary>
        /// Copies all eight values into an existing instance, matching the copy constructor field
        /// for field.
        /// </summary>
        public void CopyTo( TextIdentifier destination )
        {
            destination.SearchText = SearchText;
            destination.MatchingStrategy = MatchingStrategy;
            destination.FriendlyName = FriendlyName;
            destination.PageNumber = PageNumber;
            destination.Left = Left;
            destination.Right = Right;
            destination.Bottom = Bottom;
            destination.Top = Top;
        }

        public IPdfItem GetPdfItem( PdfConnector connector )
        {
            if (connector == null)
            {
                return null;
            }
            PdfSegment[] segments;
            // Searches pages 1 through the last page, so a match on an earlier page wins over a
            // closer one; a null connector or no match gives null.
            if (!connector.FindSegments(this.SearchText, 1, connector.Pages.Length, this.MatchingStrategy, out segments))
            {
                return null;
            }
            // Only the first segment found is used, and any other matches are ignored.
            return segments[ 0 ];
        }

        [MemberVisibility( MemberVisibilityLevel.Protected)]
        public void UpdatePosition( IPdfItem item )
        {
            if( item == null )
            {
                // No match resets the position to page 1 with an empty rectangle at zero, the same
                // reset TableLandmark uses for an invalid page.
                PageNumber = 1;
                Left = 0.0f;
                Right = 0.0f;
                Bottom = 0.0f;
                Top = 0.0f;
                return;
            }
            PageNumber = item.PageNumber;
            Left = item.Left;
            Right = item.Right;
            Bottom = item.Bottom;
            Top = item.Top;
        }
        #endregion // Public Methods
   }
}
