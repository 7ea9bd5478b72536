/*
 * Represents one text line found on a page: its text, the positioned text pieces it was built
 * from, its 1-based page and line numbers, and its bounding box. It holds the document's whole
 * page array so that it can step to neighbouring lines and collect the page's words that fall
 * inside its box. Both lookups index Pages with PageNumber - 1 and read that page's PdfLines or
 * PdfWords array.
 */
using System.Xml.Serialization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;

using RaltaRix.TypeManagement;

namespace RaltaRix.Pdf.PdfConnector
{
    [DebuggerDisplay("Text: {Text}")]
    public class PdfLine : IPdfItem
    {
        internal PdfLine(PdfPage[] pages, string text, TextWithPos[] lineParts, int pageNumber, int lineNumber, float left, float right, float top, float bottom)
        {
            Pages = pages;
            Text = text;
            LineParts = lineParts;
            PageNumber = pageNumber;
            LineNumber = lineNumber;
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        /// <summary>
        /// Page array shared across items; PageNumber - 1 picks this line's page.
        /// </summary>
        private PdfPage[] Pages { get; }
        internal TextWithPos[] LineParts { get; }

        #region Public properties

        [Description("Text of the segment.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public string Text { get; }

        [Description("Page where segment is found.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int PageNumber { get; }

        /// <summary>
        /// The setter is internal, so line numbers can be reassigned inside the assembly.
        /// GetRelativeLine relies on this value being the line's index in the page's PdfLines plus
        /// one.
        /// </summary>
        [Description("Ordinal number of line on page.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int LineNumber { get; internal set; }

        [Description("Left coordinate of the line's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Left { get; }

        [Description("Right coordinate of the line's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Right { get; }

        [Description("Top coordinate of the line's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Top { get; }

        [Description("Bottom coordinate of the line's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Bottom { get; }

        #endregion 

        #region Public methods

        [Description("Get a line relative to this one.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public bool GetRelativeLine(int relativeLineOffset, out PdfLine resultLine)
        {
            resultLine = this;

            PdfPage page = Pages[PageNumber - 1];
            int newLineNumber = LineNumber + relativeLineOffset;
            if (newLineNumber < 1 || newLineNumber > page.LineCount)
                return false;

            resultLine = page.PdfLines[newLineNumber - 1];
            return true;
        }

        /// <summary>
        /// Scans every word on this line's page and keeps, in page order, those whose box
        /// Position.ContainsArea accepts for the line's box. If nothing matches, it returns false
        /// with an empty array, never null.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Cloned)]
        public bool GetWords(out PdfWord[] words)
        {
            PdfPage page = Pages[PageNumber - 1];
            Position linePosition = new Position(Left, Bottom, Right, Top);
            List<PdfWord> foundWords = new List<PdfWord>();

            for (int wordNumber = 0; wordNumber < page.PdfWords.Length; wordNumber++)
            {
                PdfWord checkWord = page.PdfWords[wordNumber];
                if (linePosition.ContainsArea(checkWord.Left, checkWord.Top, checkWord.Right, checkWord.Bottom))
                {
                    foundWords.Add(checkWord);
                }
            }

            if (foundWords.Count == 0)
            {
                words = new PdfWord[0];
                return false;
            }

            words = foundWords.ToArray();
            return true;
        }
        #endregion
    }
}
