/*
 * Represents a text segment on a page that may be bound to a named form field. A segment with a
 * blank field name is read-only. Otherwise, setting Text stores the new value and writes it to
 * that field through the first page's parent. Like lines and words, it keeps the page array so it
 * can step to neighbouring segments on the same page, and Dispose drops both the text and the page
 * array.
 */
using System;
using System.ComponentModel;
using System.Data;

using PdfSharp.Pdf.AcroForms;

using RaltaRix.TypeManagement;
using RaltaRix.Design;

namespace RaltaRix.Pdf.PdfConnector
{
    public class PdfSegment : IPdfItem, IDisposable
    {
        internal PdfSegment(PdfPage[] pages, string fieldName, string text, int pageNumber, int segmentNumber, float left, float right, float top, float bottom)
        {
            Pages = pages;
            FieldName = fieldName;
            mText = text;
            PageNumber = pageNumber;
            SegmentNumber = segmentNumber;
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }
        /// <summary>
        /// Backing field for Text, so the setter can check and forward each write; Dispose sets it
        /// to null.
        /// </summary>
        private string mText;

        /// <summary>
        /// Derives a segment from another one. It reuses that segment's page array, text, page
        /// number and segment number, but takes a new field name and bounding box.
        /// </summary>
        internal PdfSegment(PdfSegment baseSegment, string fieldName, float left, float right, float top, float bottom) 
            : this(baseSegment.Pages, fieldName, baseSegment.mText, baseSegment.PageNumber, baseSegment.SegmentNumber, left, right, top, bottom)
        {
        }

        private PdfPage[] Pages { get; set; }

        [MemberVisibility(MemberVisibilityLevel.Cloned)]
        public string FieldName { get; }

        #region Public properties

        [Description("The segment is readonly.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public bool ReadOnly
        {
            // True for a null, empty or whitespace-only field name, because there is then no field
            // name to pass to SetFieldValue.
            get { return string.IsNullOrWhiteSpace(FieldName); }
        }

        [Description("Text of the segment.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public string Text
        {
            get
            {
                return mText;
            }
            // The checks run before anything changes: a read-only segment throws
            // ReadOnlyException, and an empty page array throws ApplicationException. The first
            // page is used only to reach its Parent, which receives the field write. The stored
            // text is updated before SetFieldValue is called.
            set
            {
                if (ReadOnly)
                    throw new ReadOnlyException("Segment is read only.");

                if (Pages.Length == 0)
                    throw new ApplicationException("Internal error trying to set segment text.  No page found.");

                var page = this.Pages[0];
                this.mText = value;

                page.Parent.SetFieldValue(FieldName, mText);
            }
        }

        [Description("Page where segment is found.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int PageNumber { get; }

        [Description("Ordinal number of segment on page.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int SegmentNumber { get; internal set; }

        [Description("Left coordinate of the segment's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Left { get; }

        [Description("Right coordinate of the segment's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Right { get; }

        [Description("Top coordinate of the segment's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Top { get; }

        [Description("Bottom coordinate of the segment's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Bottom { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Same rule as the line and word lookups: SegmentNumber plus the offset must land in
        /// 1..SegmentCount on this segment's page. Otherwise it returns false and leaves
        /// resultSegment as this. For example, segment 2 with offset 1 on a page of 2 segments
        /// gives 3 and returns false.
        /// </summary>
        [Description("Get a segment relative to this one.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public bool GetRelativeSegment(int relativeSegmentOffset, out PdfSegment resultSegment)
        {
            resultSegment = this;

            PdfPage page = Pages[PageNumber - 1];
            int newSegmentNumber = SegmentNumber + relativeSegmentOffset;
            if (newSegmentNumber < 1 || newSegmentNumber > page.SegmentCount)
                return false;

            resultSegment = page.PdfSegments[newSegmentNumber - 1];
            return true;
        }

        /// <summary>
        /// Afterwards Text reads null, and neither GetRelativeSegment nor a Text write can reach
        /// the pages, so the segment has to be rebuilt before it is used again.
        /// </summary>
        [Description("Clears the Text and Pages related to this Segment. Do not use this if you may need the Segment again without recreating it.")]
        [MemberVisibility(MemberVisibilityLevel.Framework)]
        public void Dispose()
        {
            this.mText = null;
            this.Pages = null;
        }

        #endregion 
    }
}
