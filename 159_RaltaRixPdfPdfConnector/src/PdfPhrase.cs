/*
 * Holds a phrase found on a page as a plain immutable record of its text, 1-based page number and
 * bounding box. Unlike lines, words and segments, it keeps no page array, so it offers no way to
 * move to neighbouring phrases.
 */
using System.Xml.Serialization;
using System.ComponentModel;

using RaltaRix.TypeManagement;

namespace RaltaRix.Pdf.PdfConnector
{
    public class PdfPhrase : IPdfItem
    {
        /// <summary>
        /// Internal constructor. Values are stored as given, and no setter exists to change them
        /// afterwards.
        /// </summary>
        internal PdfPhrase(string text, int pageNumber, float left, float right, float top, float bottom)
        {
            Text = text;
            PageNumber = pageNumber;
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        #region Public properties

        [Description("Text of the phrase.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public string Text { get; }

        [Description("Page where phrase is found.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int PageNumber { get; }

        [Description("Left coordinate of the phrase's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Left { get; }

        [Description("Right coordinate of the phrase's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Right { get; }

        [Description("Top coordinate of the phrase's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Top { get; }

        [Description("Bottom coordinate of the phrase's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Bottom { get; }

        #endregion
    }
}
