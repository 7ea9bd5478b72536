/*
 * Turns the positioned text pieces of a PDF page into numbered lines, segments and words plus one
 * flat page text, and also holds the page helpers around that work: rotation and off-page
 * trimming, space collapsing, annotation and link loading, page-range parsing, page extraction to
 * new files and document reloading. ParsePage runs four builders over the same ordered part list,
 * and each one groups neighbouring parts through SameLine, SameSegment and SameWord, which depend
 * on the connector's LineThreshold, SegmentThreshold and WordThreshold. CompareParts gives the
 * reading order those builders expect. Reload clears the processed-page cache before it rebuilds
 * the viewer document, the PdfSharp document and the page list. DrawnLine, DrawnLineIntersection,
 * DrawnCell and DrawnTable model ruled lines, their crossings and the cells they enclose, and all
 * their coordinate tests share one fixed tolerance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;

using PdfSharp.Pdf;

namespace RaltaRix.Pdf.PdfConnector
{
    /// <summary>
    /// Provide connectivity to Pdf files.
    /// </summary>
    public partial class PdfConnector : Component, IPdfConnector, IPostInitialization
    {
        /// <summary>
        /// An enumeration of the values that can be used to choose how table cells are filled.
        /// </summary>
        public enum TableFill
        {
            Filled,
            Sparse,
            Compact
        }

        /// <summary>
        /// Records the three grouping thresholds and the rectangle setting that were in force when
        /// a set of parsed pages was produced, so those pages can be matched against the
        /// connector's current settings.
        /// </summary>
        class PdfCacheEntry
        {
            private readonly double mLineThreshold;
            private readonly double mSegmentThreshold;
            private readonly double mWordThreshold;
            private readonly bool mIncludeRectangles;

            public PdfCacheEntry(double line, double segment, double word, bool includeRects, PdfPage[] pdfPages)
            {
                mLineThreshold = line;
                mSegmentThreshold = segment;
                mWordThreshold = word;
                mIncludeRectangles = includeRects;
                PdfPages = pdfPages;
            }

            public PdfPage[] PdfPages { get; set; }

            /// <summary>
            /// Uses exact double equality, so any change to a threshold, even a tiny one, makes the
            /// entry fail to match. For example, an entry stored with LineThreshold 2.0 does not
            /// match after the setting becomes 2.0001.
            /// </summary>
            public bool IsMatch(PdfConnector connector)
            {
                return
                    mLineThreshold == connector.LineThreshold &&
                    mSegmentThreshold == connector.SegmentThreshold &&
                    mWordThreshold == connector.WordThreshold &&
                    mIncludeRectangles == connector.IncludeRectangles;
            }
        }

        /// <summary>
        /// Orders parts in reading order. Parts on the same line are ordered left to right by their
        /// Left edge. Parts on different lines are ordered by baseline, with the higher baseline
        /// Bottom first, which means top to bottom when y grows upward, as it does in PDF page
        /// space. Baseline Top is used only to break a tie.
        /// </summary>
        private int CompareParts(TextWithPos part1, TextWithPos part2)
        {
            if (SameLine(part1, part2))
            {
                if (part1.Pos.Left < part2.Pos.Left)
                {
                    return -1;
                }
                else if (part1.Pos.Left > part2.Pos.Left)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }

            // A smaller Bottom means the part sits lower on the page, so returning 1 places part1
            // after part2.
            if (part1.BaseLine.Pos.Bottom < part2.BaseLine.Pos.Bottom)
            {
                return 1;
            }
            else if (part1.BaseLine.Pos.Bottom > part2.BaseLine.Pos.Bottom)
            {
                return -1;
            }
            else if (part1.BaseLine.Pos.Top < part2.BaseLine.Pos.Top)
            {
                return 1;
            }
            else if (part1.BaseLine.Pos.Top > part2.BaseLine.Pos.Top)
            {
                return -1;
            }
            else
            {
                // Really shouldn't ever get here, but if we do just treat them the same and make sure our baseline setup is fixed...
                return 0;
            }
        }

        /// <summary>
        /// Runs all four builders on the same parts list. The list should already be ordered by
        /// CompareParts, because every builder only compares each part with the one just before it.
        /// </summary>
        private void ParsePage(PdfPage[] pages, int pageNumber, List<TextWithPos> parts, out PdfLine[] lines, out PdfSegment[] segments, out PdfWord[] words, out string pageText)
        {
            lines = GetPageLines(pages, pageNumber, parts);
            segments = GetPageSegments(pages, pageNumber, parts);
            words = GetPageWords(pages, pageNumber, parts);
            pageText = GetPageText(parts);
        }

        /// <summary>
        /// Walks the ordered parts and starts a new line whenever SameLine fails against the
        /// previous non-empty part. Each finished line is trimmed, and it is kept only if some text
        /// is left. Kept lines are numbered from 1 per page, and each carries the bounding box of
        /// all its parts.
        /// </summary>
        private PdfLine[] GetPageLines(PdfPage[] pages, int pageNumber, List<TextWithPos> parts)
        {
            var lines = new List<PdfLine>();
            var line = new StringBuilder();
            // Holds one entry per character appended to the line, inserted spaces included, so
            // that a character index in the untrimmed line text maps to the part it came from.
            var charParts = new List<TextWithPos>();
            double left = 0;
            double right = 0;
            double top = 0;
            double bottom = 0;
            TextWithPos lastPart = null;
            int index = 0;

            foreach (var part in parts)
            {
                // Parts with empty text, such as name-only field parts, never take part in line
                // building and are not used as the previous part.
                if (part.Text.Length == 0)
                {
                    continue;
                }

                if (lastPart == null)
                {
                    line.Append(part.Text);
                    for (int i = 0; i < part.Text.Length; ++i)
                    {
                        charParts.Add(part);
                    }
                    left = part.Pos.Left;
                    right = part.Pos.Right;
                    top = part.Pos.Top;
                    bottom = part.Pos.Bottom;
                    lastPart = part;
                    continue;
                }

                // On the same line, parts are joined. A space is inserted only at a word break
                // where neither side already supplies a space: "Hello" followed by "World" across
                // a word gap gives "Hello World", while "Hello " followed by "World" gives no
                // second space.
                if (SameLine(part, lastPart))
                {
                    // If last char isn't a space and new one isn't, add one as a separation
                    if (!(SameWord(lastPart, part)))
                    {
                        if ((lastPart.Text[lastPart.Text.Length - 1] != ' ') && (part.Text[0] != ' '))
                        {
                            line.Append(' ');
                            // The inserted space gets its own position, built from the gap between
                            // the previous part and the new one, and it is flagged with false.
                            // This keeps charParts aligned one to one with the characters of the
                            // line text.
                            charParts.Add(new TextWithPos(string.Empty, " ", new Position(lastPart.Pos.Right, Math.Min(lastPart.Pos.Bottom, part.Pos.Bottom), part.Pos.Left, Math.Max(lastPart.Pos.Top, part.Pos.Top)), false));
                        }
                    }

                    line.Append(part.Text);
                    for (int i = 0; i < part.Text.Length; ++i)
                    {
                        charParts.Add(part);
                    }
                    // Grows the line box. Left and Bottom take the minimum and Right and Top take
                    // the maximum, so the box covers every part merged so far.
                    left = Math.Min(part.Pos.Left, left);
                    right = Math.Max(part.Pos.Right, right);
                    top = Math.Max(part.Pos.Top, top);
                    bottom = Math.Min(part.Pos.Bottom, bottom);
                    lastPart = part;
                    continue;
                }

                // The line has ended. The finished text is flushed first, and then the current
                // part seeds the next line with its own text, box and character entries.
                var lineStr = line.ToString().Trim();
                if (!string.IsNullOrEmpty(lineStr))
                {
                    ++index;
                    var newLine = new PdfLine(pages, lineStr, charParts.ToArray(), pageNumber, index, (float)left, (float)right, (float)top, (float)bottom);
                    lines.Add(newLine);
                }
                line.Clear();
                charParts.Clear();
                line.Append(part.Text);
                for (var i = 0; i < part.Text.Length; ++i)
                {
                    charParts.Add(part);
                }
                left = part.Pos.Left;
                right = part.Pos.Right;
                top = part.Pos.Top;
                bottom = part.Pos.Bottom;
                lastPart = part;
            }

            // Flushes the last line, which is still open when the loop ends. Without this step the
            // final line of the page would be lost.
            if (line.Length > 0)
            {
                var lineStr = line.ToString().Trim();
                if (!string.IsNullOrEmpty(lineStr))
                {
                    ++index;
                    var newLine = new PdfLine(pages, lineStr, charParts.ToArray(), pageNumber, index, (float)left, (float)right, (float)top, (float)bottom);
                    lines.Add(newLine);
                }
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Groups parts on the same line into segments. A segment ends when the line changes, when
        /// the part name changes, when the horizontal gap exceeds SegmentThreshold, or when the
        /// incoming part is a field. A segment is kept if it has a name or any trimmed text.
        /// </summary>
        private PdfSegment[] GetPageSegments(PdfPage[] pages, int pageNumber, List<TextWithPos> parts)
        {
            var segments = new List<PdfSegment>();
            var segment = new StringBuilder();
            var segmentName = string.Empty;
            double left = 0;
            double right = 0;
            double top = 0;
            double bottom = 0;
            TextWithPos lastPart = null;
            int index = 0;

            foreach (var part in parts)
            {
                // Unlike the line and word builders, this one keeps parts that have a name but no
                // text, so named fields still produce segments.
                if (part.Text.Length == 0 && part.Name.Length == 0)
                {
                    continue;
                }

                if (lastPart == null)
                {
                    segment.Append(part.Text);
                    segmentName = part.Name;
                    left = part.Pos.Left;
                    right = part.Pos.Right;
                    top = part.Pos.Top;
                    bottom = part.Pos.Bottom;
                    lastPart = part;
                    continue;
                }

                // A field part always closes the current segment, so every field starts its own
                // segment and other parts can only be appended to it.
                if (SameLine(part, lastPart) && SameSegment(lastPart, part) && !part.IsField)
                {
                    // If last char isn't a space and new one isn't, add one as a separation
                    if (!(SameWord(lastPart, part)) && lastPart.Text.Length > 0 && part.Text.Length > 0 && 
                        (lastPart.Text[lastPart.Text.Length - 1] != ' ') && (part.Text[0] != ' '))
                    {
                        segment.Append(' ');
                    }

                    segment.Append(part.Text);
                    left = Math.Min(part.Pos.Left, left);
                    right = Math.Max(part.Pos.Right, right);
                    top = Math.Max(part.Pos.Top, top);
                    bottom = Math.Min(part.Pos.Bottom, bottom);
                    lastPart = part;
                    continue;
                }

                var segmentStr = segment.ToString().Trim();
                // A segment with a name but blank text is still emitted. For example, an empty
                // field named "Total" yields a segment with name "Total" and empty text.
                if (segmentName.Length > 0 || !string.IsNullOrEmpty(segmentStr))
                {
                    ++index;
                    var newSegment = new PdfSegment(pages, segmentName, segmentStr, pageNumber, index, (float)left, (float)right, (float)top, (float)bottom);
                    segments.Add(newSegment);
                }
                segment.Clear();
                segment.Append(part.Text);
                segmentName = part.Name;
                left = part.Pos.Left;
                right = part.Pos.Right;
                top = part.Pos.Top;
                bottom = part.Pos.Bottom;
                lastPart = part;
            }

            // Flushes the final segment, using the same keep rule as inside the loop.
            if (segment.Length > 0 || segmentName.Length > 0)
            {
                var segmentStr = segment.ToString().Trim();
                if (segmentName.Length > 0 || !string.IsNullOrEmpty(segmentStr))
                {
                    ++index;
                    var newSegment = new PdfSegment(pages, segmentName, segmentStr, pageNumber, index, (float)left, (float)right, (float)top, (float)bottom);
                    segments.Add(newSegment);
                }
            }
            return segments.ToArray();
        }

        /// <summary>
        /// Merges parts into words only when they are on the same line, in the same segment, within
        /// the word gap, and neither side touches a space. The merged text is then split on spaces,
        /// because a single part can hold several words.
        /// </summary>
        private PdfWord[] GetPageWords(PdfPage[] pages, int pageNumber, List<TextWithPos> parts)
        {
            var words = new List<PdfWord>();
            var word = new StringBuilder();
            double left = 0;
            double right = 0;
            double top = 0;
            double bottom = 0;
            TextWithPos lastPart = null;
            int index = 0;

            foreach (var part in parts)
            {
                if (part.Text.Length == 0)
                {
                    continue;
                }

                if (lastPart == null)
                {
                    word.Append(part.Text);
                    left = part.Pos.Left;
                    right = part.Pos.Right;
                    top = part.Pos.Top;
                    bottom = part.Pos.Bottom;
                    lastPart = part;
                    continue;
                }

                // The boundary-space checks make a part that ends or starts with a space always
                // close the current word.
                if (SameLine(part, lastPart) && SameSegment(lastPart, part) && SameWord(lastPart, part) &&
                    (lastPart.Text[lastPart.Text.Length - 1] != ' ') && (part.Text[0] != ' '))
                {
                    word.Append(part.Text);
                    left = Math.Min(part.Pos.Left, left);
                    right = Math.Max(part.Pos.Right, right);
                    top = Math.Max(part.Pos.Top, top);
                    bottom = Math.Min(part.Pos.Bottom, bottom);
                    lastPart = part;
                    continue;
                }

                var wordStr = word.ToString().Trim();
                if (!string.IsNullOrEmpty(wordStr))
                {
                    // Each piece produced by the split becomes its own PdfWord, but all the pieces
                    // share the bounding box of the whole merged run. For example, a single part
                    // "New York" gives two words with the same box, numbered consecutively.
                    var words2 = wordStr.Split(' ');
                    foreach (var wordStr2 in words2)
                    {
                        if (string.IsNullOrWhiteSpace(wordStr2))
                        {
                            continue;
                        }

                        ++index;
                        var newWord = new PdfWord(pages, wordStr2, pageNumber, index, (float)left, (float)right, (float)top, (float)bottom);
                        words.Add(newWord);
                    }
                }
                word.Clear();
                word.Append(part.Text);
                left = part.Pos.Left;
                right = part.Pos.Right;
                top = part.Pos.Top;
                bottom = part.Pos.Bottom;
                lastPart = part;
            }

            if (word.Length > 0)
            {
                var wordStr = word.ToString().Trim();
                if (!string.IsNullOrEmpty(wordStr))
                {
                    var words2 = wordStr.Split(' ');
                    foreach (var wordStr2 in words2)
                    {
                        if (string.IsNullOrWhiteSpace(wordStr2))
                        {
                            continue;
                        }
                        ++index;

                        var newWord = new PdfWord(pages, wordStr2, pageNumber, index, (float)left, (float)right, (float)top, (float)bottom);
                        words.Add(newWord);
                    }
                }
            }
            return words.ToArray();
        }

        /// <summary>
        /// Joins all non-empty parts into one string without line breaks. Wherever the parts are
        /// not in the same word, a single space separates them, unless one side already supplies a
        /// space.
        /// </summary>
        private string GetPageText(List<TextWithPos> parts)
        {
            var pageText = new StringBuilder();
            TextWithPos lastPart = null;

            foreach (var part in parts)
            {
                if (part.Text.Length == 0)
                {
                    continue;
                }

                if (lastPart != null)
                {
                    // SameWord already checks line and segment, so this combined condition behaves
                    // the same as SameWord alone.
                    if (!(SameLine(part, lastPart) && SameSegment(lastPart, part) && SameWord(lastPart, part)))
                    {
                        if ((lastPart.Text[lastPart.Text.Length - 1] != ' ') && (part.Text[0] != ' '))
                        {
                            pageText.Append(' ');
                        }
                    }
                }
                pageText.Append(part.Text);
                lastPart = part;
            }

            return pageText.ToString();
        }
        
        /// <summary>
        /// Parts that share the same baseline object are always on the same line. Otherwise both
        /// the Bottom and the Top of their baselines must differ by no more than LineThreshold. For
        /// example, with LineThreshold 2, baseline bottoms of 100 and 101.5 and tops of 110 and 111
        /// count as the same line.
        /// </summary>
        private bool SameLine(TextWithPos part1, TextWithPos part2)
        {
            if (ReferenceEquals(part1.BaseLine, part2.BaseLine))
            {
                return true;
            }

            // The test is inclusive: a difference exactly equal to the threshold still counts as
            // the same line.
            if (Math.Abs(part1.BaseLine.Pos.Bottom - part2.BaseLine.Pos.Bottom) > LineThreshold)
            {
                return false;
            }
            if (Math.Abs(part1.BaseLine.Pos.Top - part2.BaseLine.Pos.Top) > LineThreshold)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The argument order matters: the gap is measured from the left part's Right edge to the
        /// right part's Left edge. Overlapping parts give a negative gap, so they always stay in
        /// the same segment.
        /// </summary>
        private bool SameSegment(TextWithPos leftPart, TextWithPos rightPart)
        {
            if (!SameLine(leftPart, rightPart))
            {
                return false;
            }
            if (leftPart.Name != rightPart.Name)
            {
                return false;
            }
            // For example, with SegmentThreshold 10, a right part starting at 125 after a left
            // part ending at 110 has a gap of 15, so a new segment starts.
            if (rightPart.Pos.Left - leftPart.Pos.Right > SegmentThreshold)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires the same line and the same segment, and neither part may be a lone space. The
        /// allowed gap then scales with character size: it is the larger of a quarter of the wider
        /// part's width and WordThreshold.
        /// </summary>
        private bool SameWord(TextWithPos leftPart, TextWithPos rightPart)
        {
            if (!SameLine(leftPart, rightPart))
            {
                return false;
            }
            if (!SameSegment(leftPart, rightPart))
            {
                return false;
            }
            // A part that is exactly one space always forces a word break on either side of it.
            if (leftPart.Text == " " || rightPart.Text == " ")
            {
                return false;
            }

            var leftWidth = leftPart.Pos.Right - leftPart.Pos.Left;
            var rightWidth = rightPart.Pos.Right - rightPart.Pos.Left;
            // For example, widths 8 and 6 with WordThreshold 1 give max(8/4, 1) = 2. A gap of 1.5
            // keeps the parts in one word, while a gap of 3 splits them.
            var wordBreakThreshold = Math.Max(Math.Max(leftWidth, rightWidth) / 4, WordThreshold);

            if (rightPart.Pos.Left - leftPart.Pos.Right > wordBreakThreshold)
            {
                return false;
            }
            return true;
        }

        // If going to a 90deg rotation we need to chope the top out, because it is actually the left side
        // of the actual form when printed!
        private void FixupRotation(double pageHeight, List<TextWithPos> list, int rotate)
        {
            // Only a rotation of exactly 90 changes anything, and every other value leaves the
            // list untouched. The positions are changed in place, so the parts the caller holds
            // are modified.
            if (rotate == 90)
            {
                foreach (var part in list)
                {
                    // The four edges are rotated through one temporary value. Top takes the old
                    // Left, Left takes the old Bottom, Bottom takes the old Right, and Right takes
                    // the old Top.
                    var temp = part.Pos.Top;

                    part.Pos.Top = part.Pos.Left;
                    part.Pos.Left = part.Pos.Bottom;
                    part.Pos.Bottom = part.Pos.Right;
                    part.Pos.Right = temp;

                    // The new vertical edges are then mirrored against the page height. For
                    // example, with height 800 and Left 10, Right 20, Bottom 100, Top 110, the
                    // result is Top 790, Bottom 780, Left 100 and Right 110.
                    part.Pos.Top = pageHeight - part.Pos.Top;
                    part.Pos.Bottom = pageHeight - part.Pos.Bottom;
                }
            }
        }

        // If text is tucked away off the visible page remove it....
        private List<TextWithPos> TrimRedundant(double pageHeight, List<TextWithPos> newParts)
        {
            // A null input yields a new empty list. Otherwise the same list instance comes back
            // unless filtering is needed, and then a new list is returned.
            if (newParts == null)
            {
                return new List<TextWithPos>();
            }

            if (newParts.Count == 0)
            {
                return newParts;
            }

            // Filtering only happens when the first part lies above the page height. If the first
            // part is on the page, the list is returned unchanged, even if later parts lie outside
            // it.
            if (newParts[0].Pos.Top <= pageHeight)
            {
                return newParts;
            }

            var resultList = new List<TextWithPos>();
            foreach (var part in newParts)
            {
                // When filtering does run, a page height of zero or less drops every part, and
                // parts whose Top is at or below zero or above the page height are also removed.
                if (pageHeight <= 0)
                {
                    continue;
                }
                if (part.Pos.Top <= 0)
                {
                    continue;
                }
                if (part.Pos.Top > pageHeight)
                {
                    continue;
                }
                resultList.Add(part);
            }
            return resultList;
        }

        // Only keep the first leading space...
        private List<TextWithPos> TrimSpaces(List<TextWithPos> parts)
        {
            // Removes zero-size space parts and collapses each run of consecutive space parts down
            // to its first one. Non-space parts are always kept, and they reset the run.
            var resultList = new List<TextWithPos>(parts.Count);

            bool afterSpace = false;
            foreach (var part in parts)
            {
                if (part.Text == " ")
                {
                    // A zero-size space is dropped before afterSpace is set, so it neither counts
                    // as a leading space nor ends a run.
                    if ((part.Pos.Left == part.Pos.Right) && (part.Pos.Bottom == part.Pos.Top))
                    {
                        continue;
                    }
                    // A second space in a row is dropped. For example, the parts "a", " ", " ",
                    // "b" become "a", " ", "b".
                    if (afterSpace)
                    {
                        continue;
                    }
                    afterSpace = true;
                }
                else
                {
                    afterSpace = false;
                }
                resultList.Add(part);
            }
            return resultList;
        }

        /// <summary>
        /// Collects the non-widget annotations of a 1-based page. It also turns every annotation
        /// whose action carries a URI into a LinkField, which is returned through linkFieldList.
        /// Positions come from each annotation's rectangle, with the location taken as the left and
        /// bottom edges.
        /// </summary>
        private List<PdfAnnotation> LoadAnnotations(int pageNumber, out List<FormField> linkFieldList)
        {
            var annotations = new List<PdfAnnotation>();
            linkFieldList = new List<FormField>();
            // pageNumber is 1-based, so page 1 reads mSharpDoc.Pages[0]. A value of zero or above
            // the page count fails the indexer.
            var page = mSharpDoc.Pages[pageNumber - 1];
            int count = 0;

            foreach (PdfItem item in (PdfArray) page.Annotations)
            {
                // The counter increases for every array item, including widgets and items that are
                // not annotations. That makes it the item's position in the annotation array, and
                // it is used as the index of each link segment.
                ++count;
                var annotation = item as PdfSharp.Pdf.Annotations.PdfAnnotation;
                if (annotation != null)
                {
                    var subType = annotation.Elements.GetString("/Subtype");
                    AnnotationType type;
                    switch (subType)
                    {
                        // Widget annotations are form fields, so they produce neither an
                        // annotation nor a link.
                        case "/Widget": // Skip form fields...
                            continue;
                        case "/Highlight":
                            type = AnnotationType.Highlight;
                            break;
                        case "/Text":
                            type = AnnotationType.Text;
                            break;
                        case "/Link":
                            type = AnnotationType.Link;
                            break;
                        default:
                            type = AnnotationType.Unknown;
                            break;
                    }

                    var left = (float)annotation.Rectangle.Location.X;
                    var bottom = (float)annotation.Rectangle.Location.Y;
                    var width = (float)annotation.Rectangle.Width;
                    var height = (float)annotation.Rectangle.Height;
                    // Alpha is fixed at 255, so every annotation colour is fully opaque whatever
                    // the source colour holds.
                    var color = System.Drawing.Color.FromArgb(255, annotation.Color.R, annotation.Color.G, annotation.Color.B);

                    // An annotation with an action dictionary but no URI is skipped entirely, so
                    // no PdfAnnotation is added for it. An annotation with no action at all is
                    // still added.
                    var action = annotation.Elements.GetDictionary("/A");
                    if (action != null)
                    {
                        var uri = action.Elements.GetString("/URI");
                        if (string.IsNullOrEmpty(uri))
                        {
                            continue;
                        }

                        // Link names are numbered by the links found so far, not by array
                        // position, so the names run Link_1, Link_2 and so on without gaps.
                        var fieldName = "Link_" + (linkFieldList.Count + 1);
                        var segment = new PdfSegment(null, fieldName, uri, pageNumber, count, left, left + width, bottom + height, bottom);
                        linkFieldList.Add(new LinkField(segment));
                    }

                    // The rectangle is passed as left, right, top and bottom, with the top and
                    // right derived as bottom plus height and left plus width.
                    var pdfAnnotation = new PdfAnnotation(annotation, type, annotation.Contents, pageNumber, left, left + width, bottom + height, bottom, color);
                    annotations.Add(pdfAnnotation);
                }
            }
            return annotations;
        }

        /// <summary>
        /// Parses comma-separated page ranges into a list of tuple with intex from, index to.
        /// Throws an ArgumentException if page number ranges are invalid.
        /// </summary>
        private List<Tuple<int, int>> ParsePdfPageValues(string values)
        {
            // Parses text such as "1,3-5" into the pairs (1,1) and (3,5). Every page number must
            // lie between 1 and the document's page count. An empty entry, such as the one a
            // trailing comma produces, throws.
            var pageRanges = values.Split(',');
            var retval = new List<Tuple<int, int>>();

            foreach (var pr in pageRanges)
            {
                var trimmedRange = pr.Trim();
                if (trimmedRange.Length == 0)
                {
                    throw new ArgumentException("Empty pdf page found");
                }

                int pageStart, pageEnd;

                // Splitting on '-' gives one piece for a single page and two for a range. Any
                // other count, as in "1-2-3", throws. A leading dash as in "-2" gives an empty
                // first piece, which fails to parse.
                var dashDelimiters = trimmedRange.Split('-');
                if (dashDelimiters.Length == 1)
                {
                    int pageNumber;
                    // int.TryParse with default styles accepts surrounding white space, so an
                    // entry like "3 - 5" still parses as the range 3 to 5.
                    if (!int.TryParse(dashDelimiters[0], out pageNumber) || pageNumber <= 0 || pageNumber > mSharpDoc.PageCount)
                    {
                        throw new ArgumentException("Invalid pdf page found: " + trimmedRange);
                    }
                    pageStart = pageNumber;
                    pageEnd = pageNumber;
                }
                else if (dashDelimiters.Length == 2)
                {
                    // Dashed range...
                    if (!int.TryParse(dashDelimiters[0], out pageStart) ||
                        !int.TryParse(dashDelimiters[1], out pageEnd) ||
                        pageEnd > mSharpDoc.PageCount ||
                        pageStart > mSharpDoc.PageCount ||
                        pageEnd < pageStart ||
                        pageEnd == 0 ||
                        pageStart == 0)
                    {
                        // A reversed range such as "5-3", a page of zero, or a page beyond the
                        // count throws. An equal pair such as "4-4" is accepted.
                        throw new ArgumentException("Invalid pdf range found: " + trimmedRange);
                    }
                }
                else
                {
                    throw new ArgumentException("Invalid pdf range found: " + trimmedRange);
                }

                var processedNow = Tuple.Create(pageStart, pageEnd);
                retval.Add(processedNow);
            }

            return retval;
        }

        /// <summary>
        /// An explicit non-blank name wins. Otherwise "-Extract" is added before the extension of
        /// the configured output path, or of the source file path when no output path is set.
        /// </summary>
        private string CalculateOutputName(string fileName)
        {
            if (!string.IsNullOrWhiteSpace(fileName))
            {
                return fileName;
            }

            if (!string.IsNullOrWhiteSpace(mOutputName.FilePath))
            {
                // For example, an output path of C:\out\report.pdf yields
                // C:\out\report-Extract.pdf. The separator is always a backslash.
                return
                    System.IO.Path.GetDirectoryName(mOutputName.FilePath) + '\\' +
                    System.IO.Path.GetFileNameWithoutExtension(mOutputName.FilePath) + "-Extract" +
                    System.IO.Path.GetExtension(mOutputName.FilePath);
            }

            return
                System.IO.Path.GetDirectoryName(mFileName.FilePath) + '\\' +
                System.IO.Path.GetFileNameWithoutExtension(mFileName.FilePath) + "-Extract" +
                System.IO.Path.GetExtension(mFileName.FilePath);
        }

        /// <summary>
        /// Index i in pagesToExtract stands for page i+1. Each selected page is saved to its own
        /// new document, and the input document stays open until all of them are written.
        /// </summary>
        private void ExtractFilePerPage(string outputName, bool[] pagesToExtract)
        {
            using (var input = OpenSharpDocForImport())
            {
                for (int i = 0; i < pagesToExtract.Length; ++i)
                {
                    if (pagesToExtract[i])
                    {
                        using (var doc = new PdfSharp.Pdf.PdfDocument())
                        {
                            doc.AddPage(input.Pages[i]);
                            // For example, an output name of C:\out\r.pdf and index 2 give
                            // C:\out\r-Page3.pdf, which CalculateUniqueName then adjusts if that
                            // file already exists.
                            string newFileName =
                                System.IO.Path.GetDirectoryName(outputName) + '\\' +
                                System.IO.Path.GetFileNameWithoutExtension(outputName) + "-Page" + (i + 1) +
                                System.IO.Path.GetExtension(outputName);
                            var saveFileName = CalculateUniqueName(newFileName);
                            doc.Save(saveFileName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes all selected pages into one file, under a name made unique so that no existing
        /// file is overwritten.
        /// </summary>
        private void ExtractSingleFile(string outputName, bool[] pagesToExtract)
        {
            using (var doc = ExtractToSingleFile(pagesToExtract))
            {
                var saveFileName = CalculateUniqueName(outputName);
                doc.Save(saveFileName);
            }
        }

		/// <summary>
		/// Returns a new document holding the selected pages in ascending page order, and the
		/// caller must dispose it. All pages are added before the input document is disposed.
		/// </summary>
		internal PdfSharp.Pdf.PdfDocument ExtractToSingleFile(bool[] pagesToExtract)
        {
            var doc = new PdfSharp.Pdf.PdfDocument();
            using (var input = OpenSharpDocForImport())
            {
                for (int i = 0; i < pagesToExtract.Length; ++i)
                {
                    if (pagesToExtract[i])
                    {
                        doc.AddPage(input.Pages[i]);
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// Accepts only a path that has a directory, a file name and an extension. For example,
        /// "report.pdf" fails for lack of a directory, and "C:\out\report" fails for lack of an
        /// extension.
        /// </summary>
        private bool IsValidFilePath(string fileName)
        {
            var directory = System.IO.Path.GetDirectoryName(fileName);
            var onlyFilename = System.IO.Path.GetFileNameWithoutExtension(fileName);
            var extension = System.IO.Path.GetExtension(fileName);

            if (string.IsNullOrEmpty(directory) || string.IsNullOrEmpty(onlyFilename) || string.IsNullOrEmpty(extension))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the name unchanged if no file exists under it. Otherwise it tries the suffixes
        /// -1, -2 and so on in turn. For example, if a.pdf and a-1.pdf both exist, the result is
        /// a-2.pdf.
        /// </summary>
        private string CalculateUniqueName(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return fileName;
            }
            var suf = 1;
            var directory = System.IO.Path.GetDirectoryName(fileName);
            var onlyFilename = System.IO.Path.GetFileNameWithoutExtension(fileName);
            var extension = System.IO.Path.GetExtension(fileName);

            while (File.Exists(directory + "\\" + onlyFilename + "-" + suf + extension))
            {
                suf++;
            }
            return directory + "\\" + onlyFilename + "-" + suf + extension;
        }

        /// <summary>
        /// Reloads from the configured file, and both the viewer document and the PdfSharp document
        /// are rebuilt. It returns false without throwing when no valid file name is available.
        /// </summary>
        private bool Reload()
        {
            string fileName;
            if (!GetValidFilename(out fileName))
            {
                return false;
            }

            try
            {
                MemoryStream stream = GetPdfStream(fileName);
                return Reload(stream, true, false);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.PDF, this, "Exception attempting to open PDF file " + fileName + ".");
                Diagnostic.PublishException(ex);
                // At design time the failure is rethrown with the message wrapped around it, so
                // the designer shows it. At run time it is only traced and published, and the
                // method returns false.
                if (this.Site != null && this.Site.DesignMode)
                    throw new Exception("Unable to open the file you requested.\n\nMessage: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// Rebuilds the connector state from one stream. Any exception is traced and published, and
        /// the method returns false.
        /// </summary>
        private bool Reload(MemoryStream stream, bool reloadSharpDoc, bool detectDocumentType)
        {
            try
            {
                // The cache is cleared before loading, so pages parsed from the previous document
                // cannot be returned for the new one.
                mProcessedPdfCache.Clear();
                mViewerDoc = PdfiumViewer.PdfDocument.Load(stream);
                if (reloadSharpDoc)
                {
                    // When reloadSharpDoc is false, the existing PdfSharp document is kept and
                    // only the viewer document is replaced from the stream.
                    mSharpDoc = OpenSharpDoc(stream);
                }
                // The page list is rebuilt after both documents are set. Document-type detection
                // runs afterwards, and only when it is requested.
                mPages = LoadPdf();
                if (detectDocumentType)
                {
                    DetermineDetectedDocumentTypes();
                }
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.PDF, this, "Exception while reloading pdf:");
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Never)]
        public void OnInitializationComplete(object sender)
        {
            // Marks that initialization has finished. The flag is set only through this callback.
            mInitializationComplete = true;
        }

        [StructLayout(LayoutKind.Auto)]
        struct ColorEntry
        {
            public int colorIdx;
        }

        /// <summary>
        /// Pairs a PdfSharp page with a page number. Both values are fixed at construction.
        /// </summary>
        class NumberedAcroPage
        {
            public PdfSharp.Pdf.PdfPage Page { get; private set; }

            public int PageNumber { get; private set; }

            public NumberedAcroPage(PdfSharp.Pdf.PdfPage page, int pageNumber)
            {
                Page = page;
                PageNumber = pageNumber;
            }
        }
    }

    /// <summary>
    /// Holds the cells found in a drawn grid, together with its row and column counts, which are
    /// assigned by whoever fills it.
    /// </summary>
    class DrawnTable
    {
        public DrawnTable()
        {
            Cells = new List<DrawnCell>();
        }

        public List<DrawnCell> Cells { get; private set; }

        public int ColumnCount { get; set; }

        public int RowCount { get; set; }

        public Position Bounds
        {
            get
            {
                // An empty table, or one with a zero row or column count, has no bounds and
                // returns null.
                if (Cells.Count == 0 || ColumnCount == 0 || RowCount == 0)
                {
                    return null;
                }

                double left = Cells[0].TopLeft.X;
                double right = Cells[0].BottomRight.X;
                double top = Cells[0].TopLeft.Y;
                double bottom = Cells[0].BottomRight.Y;

                foreach (var cell in Cells)
                {
                    if (cell.TopLeft.X > left)
                    {
                        left = cell.TopLeft.X;
                    }
                    if (cell.TopLeft.Y < top)
                    {
                        top = cell.TopLeft.Y;
                    }
                    if (cell.BottomRight.X < right)
                    {
                        right = cell.BottomRight.X;
                    }
                    if (cell.BottomRight.Y > bottom)
                    {
                        bottom = cell.BottomRight.Y;
                    }
                }

                return new Position(right, top, left, bottom);
            }
        }
    }

    /// <summary>
    /// Represents one cell enclosed by four line intersections. The cell's text and its grid
    /// placement are set after construction.
    /// </summary>
    [DebuggerDisplay("({BottomRight.X},{BottomRight.Y})->({TopLeft.X},{TopLeft.Y}) [{BottomRight.Corners}][{BottomLeft.Corners}][{TopRight.Corners}][{TopLeft.Corners}]")]
    class DrawnCell
    {
        public DrawnCell(DrawnLineIntersection bottomRight, DrawnLineIntersection bottomLeft, DrawnLineIntersection topRight, DrawnLineIntersection topLeft)
        {
            BottomRight = bottomRight;
            BottomLeft = bottomLeft;
            TopRight = topRight;
            TopLeft = topLeft;
            Value = string.Empty;
            // The column and row placement and the spans all start at 0, and the text starts
            // empty, until a caller assigns them.
            InitialColumn = 0;
            ColumnSpan = 0;
            InitialRow = 0;
            RowSpan = 0;
        }

        public DrawnLineIntersection BottomRight { get; private set; }

        public DrawnLineIntersection BottomLeft { get; private set; }

        public DrawnLineIntersection TopRight { get; private set; }

        public DrawnLineIntersection TopLeft { get; private set; }

        public string Value { get; set; }

        public LinePiece[] LinePieces { get; set; }

        public int InitialColumn { get; set; }

        public int ColumnSpan { get; set; }

        public int InitialRow { get; set; }

        public int RowSpan { get; set; }

        public override string ToString()
        {
            return
                $"({BottomRight.X}, " +
                $"{BottomRight.Y})->" +
                $"({TopLeft.X}, " +
                $"{TopLeft.Y}) " +
                $"[{BottomRight.Corners}]" +
                $"[{BottomLeft.Corners}]" +
                $"[{TopRight.Corners}]" +
                $"[{TopLeft.Corners}]";
        }
    }

    /// <summary>
    /// Represents the crossing of a vertical line and a horizontal line at a point. Corners records
    /// which of the four quadrants around that point are closed by both lines, and the four line
    /// properties keep the lines that reach out in each direction.
    /// </summary>
    [DebuggerDisplay("({X},{Y})->{Corners}")]
    class DrawnLineIntersection
    {
        [Flags]
        public enum CornerEdges
        {
            None = 0,
            TopLeft = 1,
            TopRight = 2,
            BottomLeft = 4,
            BottomRight = 8
        }

        /// <summary>
        /// This constructor expects the normalised form that the DrawnLine constructor produces:
        /// for the vertical line, FromY is the top; for the horizontal line, FromX is the left end.
        /// </summary>
        public DrawnLineIntersection(DrawnLine verticalLine, DrawnLine horizontalLine)
        {
            var corners = CornerEdges.None;
            // The crossing point takes its X from the vertical line and its Y from the horizontal
            // line.
            X = verticalLine.FromX;
            Y = horizontalLine.FromY;

            // A quadrant is set only where both lines extend beyond the point by more than
            // LINE_TOLERANCE. For example, a vertical line from (10,100) to (10,0) and a
            // horizontal line from (0,40) to (50,40) cross at (10,40) with all four flags set. A
            // line that ends within 1.5 of the point adds no flag on that side.
            if (DrawnLine.ComparePointsGT(verticalLine.FromY, Y))
            {
                if (DrawnLine.ComparePointsLT(horizontalLine.FromX, X))
                {
                    corners |= CornerEdges.TopLeft;
                    UpLine = verticalLine;
                    LeftLine = horizontalLine;
                }
                if (DrawnLine.ComparePointsGT(horizontalLine.ToX, X))
                {
                    corners |= CornerEdges.TopRight;
                    UpLine = verticalLine;
                    RightLine = horizontalLine;
                }
            }
            // Downward extension is tested against ToY, the lower end of the normalised vertical
            // line.
            if (DrawnLine.ComparePointsLT(verticalLine.ToY, Y))
            {
                if (DrawnLine.ComparePointsLT(horizontalLine.FromX, X))
                {
                    corners |= CornerEdges.BottomLeft;
                    DownLine = verticalLine;
                    LeftLine = horizontalLine;
                }
                if (DrawnLine.ComparePointsGT(horizontalLine.ToX, X))
                {
                    corners |= CornerEdges.BottomRight;
                    DownLine = verticalLine;
                    RightLine = horizontalLine;
                }
            }
            Corners = corners;
        }

        public CornerEdges Corners { get; private set; }

        public double X { get; private set; }

        public double Y { get; private set; }

        public DrawnLine LeftLine { get; private set; }

        public DrawnLine RightLine { get; private set; }

        public DrawnLine UpLine { get; private set; }

        public DrawnLine DownLine { get; private set; }
    }

    [DebuggerDisplay("({FromX},{FromY})->({ToX},{ToY})")]
    class DrawnLine
    {
        /// <summary>
        /// The same tolerance of 1.5 applies to every coordinate comparison below.
        /// </summary>
        public const double LINE_TOLERANCE = 1.5;

        /// <summary>
        /// "Greater" means more than 1.5 above. For example, ComparePointsGT(12, 10) is true, while
        /// ComparePointsGT(11, 10) is false.
        /// </summary>
        public static bool ComparePointsGT(double point1, double point2)
        {
            var result = point1 - point2;
            if (result > LINE_TOLERANCE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The GE and LE tests accept values that fall just short. For example, ComparePointsGE(9,
        /// 10) is true because the difference of -1 is above -1.5.
        /// </summary>
        public static bool ComparePointsGE(double point1, double point2)
        {
            var result = point1 - point2;
            if (result > -LINE_TOLERANCE)
            {
                return true;
            }
            return false;
        }

        public static bool ComparePointsLT(double point1, double point2)
        {
            var result = point1 - point2;
            if (result < -LINE_TOLERANCE)
            {
                return true;
            }
            return false;
        }

        public static bool ComparePointsLE(double point1, double point2)
        {
            var result = point1 - point2;
            if (result < LINE_TOLERANCE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both bounds are strict, so a difference of exactly 1.5 counts as not equal.
        /// </summary>
        public static bool ComparePointsEQ(double point1, double point2)
        {
            var result = point1 - point2;
            if (result > -LINE_TOLERANCE && result < LINE_TOLERANCE)
            {
                return true;
            }
            return false;
        }

        public static bool ComparePointsNE(double point1, double point2)
        {
            var result = point1 - point2;
            if (result < -LINE_TOLERANCE || result > LINE_TOLERANCE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gives 0 within the tolerance band, and the sign of the difference outside it. For
        /// example, ComparePoints(10, 11) returns 0, while ComparePoints(10, 12) returns -1.
        /// </summary>
        public static int ComparePoints(double point1, double point2)
        {
            var result = point1 - point2;
            if (result > -LINE_TOLERANCE && result < LINE_TOLERANCE)
            {
                return 0;
            }
            if (result > 0)
            {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Normalises the endpoints so that later code can rely on a fixed direction. The
        /// Intersections list starts empty.
        /// </summary>
        public DrawnLine(double fromX, double fromY, double toX, double toY)
        {
            Intersections = new List<DrawnLineIntersection>();

            // A line counts as vertical when its ends differ in X by less than 1.5. Every other
            // line is flagged as not vertical.
            if (DrawnLine.ComparePointsEQ(fromX, toX))
            {
                IsVertical = true;
                // Vertical lines are stored top-down. For example, DrawnLine(5, 0, 5, 100) stores
                // From (5,100) and To (5,0).
                if (fromY < toY)
                {
                    FromX = fromX;
                    FromY = toY;
                    ToX = toX;
                    ToY = fromY;
                }
                else
                {
                    FromX = fromX;
                    FromY = fromY;
                    ToX = toX;
                    ToY = toY;
                }
            }
            else
            {
                IsVertical = false;
                // Horizontal lines are stored left to right, and each end keeps its own Y value.
                if (fromX > toX)
                {
                    FromX = toX;
                    FromY = fromY;
                    ToX = fromX;
                    ToY = toY;
                }
                else
                {
                    FromX = fromX;
                    FromY = fromY;
                    ToX = toX;
                    ToY = toY;
                }
            }
        }

        public double FromX { get; private set; }
        public double FromY { get; private set; }

        public double ToX { get; private set; }
        public double ToY { get; private set; }

        public bool IsVertical { get; private set; }

        public List<DrawnLineIntersection> Intersections { get; private set; }
    }
}
