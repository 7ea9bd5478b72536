/*
 * Represents one word found on a page: its text, 1-based page and word numbers, and bounding box.
 * It keeps the document's page array so GetRelativeWord can step to other words on the same page
 * by number. PdfLine.GetWords gathers these objects by comparing their boxes with a line's box.
 */
using System.Xml.Serialization;
using System.ComponentModel;

using RaltaRix.TypeManagement;

namespace RaltaRix.Pdf.PdfConnector
{
    public class PdfWord : IPdfItem
    {
        internal PdfWord(PdfPage[] pages, string text, int pageNumber, int wordNumber, float left, float right, float top, float bottom)
        {
            Pages = pages;
            Text = text;
            PageNumber = pageNumber;
            WordNumber = wordNumber;
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
        }

        /// <summary>
        /// Page array shared across items; PageNumber - 1 picks this word's page.
        /// </summary>
        private PdfPage[] Pages { get; }

        #region Public properties

        [Description("Text of the word.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public string Text { get; }

        [Description("Page where word is found.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int PageNumber { get; }

        /// <summary>
        /// The setter is internal, so word numbers can be reassigned inside the assembly.
        /// Navigation assumes this value equals the word's index in the page's PdfWords plus one.
        /// </summary>
        [Description("Ordinal number of word on page.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public int WordNumber { get; internal set; }


        [Description("Left coordinate of the word's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Left { get; }

        [Description("Right coordinate of the word's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Right { get; }

        [Description("Top coordinate of the word's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Top { get; }

        [Description("Bottom coordinate of the word's bounding box.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public float Bottom { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the offset to WordNumber and requires the result to fall within 1..WordCount on the
        /// same page; otherwise it returns false and leaves resultWord as this word. For word 5
        /// with offset 2 it returns PdfWords[6].
        /// </summary>
        [Description("Get a word relative to this one.")]
        [MemberVisibility(MemberVisibilityLevel.Custom)]
        public bool GetRelativeWord(int relativeWordOffset, out PdfWord resultWord)
        {
            resultWord = this;

            PdfPage page = Pages[PageNumber - 1];
            int newWordNumber = WordNumber + relativeWordOffset;
            if (newWordNumber < 1 || newWordNumber > page.WordCount)
                return false;

            resultWord = page.PdfWords[newWordNumber - 1];
            return true;
        }

        #endregion 
    }
}
