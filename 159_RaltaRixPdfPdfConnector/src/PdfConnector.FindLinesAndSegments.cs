/*
 * Runs text searches over the pages of an opened PDF, held in mPages as a 0-based array of PdfPage
 * that is indexed by subtracting one from 1-based page numbers. Range searches walk from startPage
 * to endPage in page order, then in each page's stored line or segment order, and test each text
 * with FindString or MatchString; the shorter overloads supply page 1 and the last page. Anchored
 * searches first gather every match in the document, then keep those for which IsAfter holds
 * against a given line, segment or word. Relative searches take the n-th match and step by an
 * offset within its page, and area searches return the first segment or word on one page that
 * touches a rectangle.
 */
namespace RaltaRix.Pdf.PdfConnector
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using RaltaRix.TypeManagement;

    /// <summary>
    /// Represents a PDF connector instance.
    /// </summary>
    public partial class PdfConnector : Component, IPdfConnector
    {
        /// <summary>
        /// Search for text and return the page numbers for all pages where found.
        /// </summary>
        [Description("Search for text and return the page numbers for all pages where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindPages(string searchFor, int startPage, int endPage, out int[] pageNumbers)
        {
            // EnsureOpen runs before mPages is read. The out array is set to an empty array
            // straight after, so every false return hands back an empty array rather than null.
            EnsureOpen();
            pageNumbers = new int[0];

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            // A list keeps pages in the order they are visited, so the result is in ascending page
            // order.
            List<int> foundPages = new List<int>();

            // The empty-text test runs before these range checks, so an empty searchFor with a bad
            // range returns false instead of throwing. Once searchFor is non-empty, a bad range
            // throws ArgumentException rather than returning false.
            if (startPage < 1)
                throw new ArgumentException("Start page must be at least 1.", "startPage");

            if (endPage > mPages.Length)
                throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage");

            if (startPage > endPage)
                throw new ArgumentException("Start page cannot be greater than end page.", "startPage");

            // Page numbers are 1-based and indexes 0-based: startPage 2 and endPage 4 visit
            // mPages[1] through mPages[3], which are the 2nd to the 4th pages inclusive.
            for (int i = startPage - 1; i < endPage; i++)
            {
                PdfPage currentPdfPage = mPages[i];
                // FindString returns a position, and a negative value means no match. Each page is
                // visited once, so it is added at most once. The number stored is the page's own
                // PageNumber, not i + 1.
                if (FindString(currentPdfPage.Text, searchFor) >= 0)
                    foundPages.Add(currentPdfPage.PageNumber);
            }

            if (foundPages.Count > 0)
            {
                pageNumbers = foundPages.ToArray();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Search for text and return the page numbers for all pages where found.
        /// </summary>
        [Description("Search for text and return the page numbers for all pages where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindPages(string searchFor, PdfLine searchAfter, out int[] pageNumbers)
        {
            // The null test on searchAfter comes first, so a null anchor throws even when
            // searchFor is empty. Empty text then returns false without calling EnsureOpen.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            if (string.IsNullOrEmpty(searchFor))
            {
                pageNumbers = new int[0];
                return false;
            }

            EnsureOpen();

            // A set is used because several matching lines can sit on one page, and each page
            // number must appear only once.
            HashSet<int> pages = new HashSet<int>();
            PdfLine[] lines;

            // The return value is not checked. FindLines always assigns the array, and leaves it
            // empty when nothing matches, so the loop simply runs zero times. The search covers
            // the whole document, so a document with no pages makes its range check throw
            // ArgumentException, because 1 is then greater than 0.
            FindLines(searchFor, out lines);

            foreach (PdfLine currentLine in lines)
                if (IsAfter(currentLine, searchAfter))
                    pages.Add(currentLine.PageNumber);

            if (pages.Count == 0)
            {
                pageNumbers = new int[0];
                return false;
            }

            // The array is sized exactly to the set and filled in the set's enumeration order.
            // HashSet defines no order, so callers should not rely on ascending page numbers.
            pageNumbers = new int[pages.Count];
            pages.CopyTo(pageNumbers);

            return true;
        }

        /// <summary>
        /// Search for text and return the page numbers for all pages where found.
        /// </summary>
        [Description("Search for text and return the page numbers for all pages where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindPages(string searchFor, PdfSegment searchAfter, out int[] pageNumbers)
        {
            // This follows the same steps as the line-anchored overload, but matches come from
            // FindSegments, and IsAfter compares each segment with the anchor segment.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            if (string.IsNullOrEmpty(searchFor))
            {
                pageNumbers = new int[0];
                return false;
            }

            EnsureOpen();

            HashSet<int> pages = new HashSet<int>();
            PdfSegment[] segments;

            // Only the array is used. FindSegments leaves it empty when nothing matches, so the
            // filter loop below is skipped.
            FindSegments(searchFor, out segments);

            foreach (PdfSegment currentSegment in segments)
                if (IsAfter(currentSegment, searchAfter))
                    pages.Add(currentSegment.PageNumber);

            if (pages.Count == 0)
            {
                pageNumbers = new int[0];
                return false;
            }

            pageNumbers = new int[pages.Count];
            pages.CopyTo(pageNumbers);
            return true;
        }

        /// <summary>Search for text and return the page numbers for all pages where found.</summary>
        [Description("Search for text and return the page numbers for all pages where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindPages(string searchFor, PdfWord searchAfter, out int[] pageNumbers)
        {
            // This follows the same steps again, with matches from FindWords and an anchor word. A
            // page is recorded once however many of its words match.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            if (string.IsNullOrEmpty(searchFor))
            {
                pageNumbers = new int[0];
                return false;
            }

            EnsureOpen();

            HashSet<int> pages = new HashSet<int>();
            PdfWord[] words;

            // The return value of FindWords is not checked; only the array it yields is walked.
            FindWords(searchFor, out words);

            foreach (PdfWord currentWord in words)
                if (IsAfter(currentWord, searchAfter))
                    pages.Add(currentWord.PageNumber);

            if (pages.Count == 0)
            {
                pageNumbers = new int[0];
                return false;
            }

            pageNumbers = new int[pages.Count];
            pages.CopyTo(pageNumbers);
            return true;
        }

        /// <summary>
        /// Find any PDF segment touching an area.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="right">The right.</param>
        /// <param name="bottom">The bottom.</param>
        /// <param name="foundSegment">The found segment.</param>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.Event)]
        public bool FindSegmentInArea(int pageNumber, float left, float top, float right, float bottom, out PdfSegment foundSegment)
        {
            // foundSegment is cleared first, so every false return leaves it null.
            foundSegment = null;
            EnsureOpen();

            // The rectangle must have left ≤ right and top ≥ bottom, so top is the larger y value.
            // Left 10, right 50, top 700, bottom 680 passes. Swapping top and bottom to 680 and
            // 700 returns false instead of throwing.
            if (left > right || top < bottom)
                return false;

            // An out-of-range page also returns false. The text searches in this class throw for a
            // bad page.
            if (pageNumber < 1 || pageNumber > mPages.Length)
                return false;

            PdfPage page = mPages[pageNumber - 1];
            // Position takes its edges in left, bottom, right, top order, which differs from this
            // method's parameter order. Reordering these arguments would quietly change the search
            // area.
            Position searchArea = new Position(left, bottom, right, top);

            foreach (PdfSegment segment in page.PdfSegments)
            {
                // Segments are tested in the page's stored order, and the first hit ends the
                // search, so when segments overlap the area the earliest one is returned. A
                // segment whose text is empty or only whitespace is passed over even if its box
                // touches the area.
                if (searchArea.IntersectsWithArea(segment.Left, segment.Top, segment.Right, segment.Bottom)
                    && !string.IsNullOrWhiteSpace(segment.Text))
                {
                    foundSegment = segment;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Find any PDF word touching an area.
        /// </summary>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="left">The left.</param>
        /// <param name="top">The top.</param>
        /// <param name="right">The right.</param>
        /// <param name="bottom">The bottom.</param>
        /// <param name="foundWord">The found word.</param>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.Event)]
        public bool FindWordInArea(int pageNumber, float left, float top, float right, float bottom, out PdfWord foundWord)
        {
            // foundWord is cleared first, so every false return leaves it null. The rectangle and
            // page checks below match those of FindSegmentInArea.
            foundWord = null;
            EnsureOpen();

            if (left > right || top < bottom)
                return false;

            if (pageNumber < 1 || pageNumber > mPages.Length)
                return false;

            PdfPage page = mPages[pageNumber - 1];
            // The edges are passed in Position's left, bottom, right, top order.
            Position searchArea = new Position(left, bottom, right, top);

            foreach (PdfWord word in page.PdfWords)
            {
                // Words are not filtered on their text. The first word in page order whose box
                // intersects the area is returned.
                if (searchArea.IntersectsWithArea(word.Left, word.Top, word.Right, word.Bottom))
                {
                    foundWord = word;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Search for text and return the line where found.
        /// </summary>
        [Description("Search for text and return the line where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindLine(string searchFor, out PdfLine line)
        {
            // EnsureOpen runs first because mPages.Length is read for the end page. With zero
            // pages, the called overload throws ArgumentException, since startPage 1 exceeds
            // endPage 0.
            EnsureOpen();
            return FindLine(searchFor, 1, mPages.Length, out line);
        }

        /// <summary>
        /// Search for text and return the line where found.
        /// </summary>
        [Description("Search for text and return the line where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindLine(string searchFor, int startPage, out PdfLine line)
        {
            // startPage is checked by the called overload. A value past the last page throws
            // there, because it is then greater than endPage.
            EnsureOpen();
            return FindLine(searchFor, startPage, mPages.Length, out line);
        }

        /// <summary>
        /// Search for text and return the line where found.
        /// </summary>
        [Description("Search for text and return the line where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindLine(string searchFor, int startPage, int endPage, out PdfLine line)
        {
            // line is cleared, so an empty search text or a search with no match returns false
            // with a null line.
            EnsureOpen();
            line = null;

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            // The range checks run only after the empty-text test, so an empty searchFor never
            // throws for a bad range.
            if (startPage < 1)
                throw new ArgumentException("Start page must be at least 1.", "startPage");

            if (endPage > mPages.Length)
                throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage");

            if (startPage > endPage)
                throw new ArgumentException("Start page cannot be greater than end page.", "startPage");

            // Pages are walked in order, and each page's lines in PdfLines order. The first line
            // whose text holds a FindString match is returned, so the result is the earliest match
            // in the range.
            for (int i = startPage - 1; i < endPage; i++)
            {
                PdfPage currentPdfPage = mPages[i];
                for (int i2 = 0; i2 < currentPdfPage.PdfLines.Length; i2++)
                {
                    PdfLine currentLine = currentPdfPage.PdfLines[i2];
                    if (FindString(currentLine.Text, searchFor) >= 0)
                    {
                        line = currentLine;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Search for text and return the line where found.
        /// </summary>
        [Description("Search for text and return the line where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindLine(string searchFor, PdfLine searchAfter, out PdfLine line)
        {
            // The anchor is checked before EnsureOpen and before the empty-text test, so a null
            // anchor throws even when searchFor is empty.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            EnsureOpen();
            line = null;

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            PdfLine[] lines;
            // Every matching line in the document is gathered in page-then-line order. The first
            // one for which IsAfter holds against searchAfter is taken. The return value is not
            // needed because the array is empty when nothing matches.
            FindLines(searchFor, out lines);

            foreach (PdfLine currentLine in lines)
            {
                if (IsAfter(currentLine, searchAfter))
                {
                    line = currentLine;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Search for text and return the line where found.
        /// </summary>
        [Description("Search for text and return the line where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindLine(string searchFor, PdfSegment searchAfter, out PdfLine line)
        {
            // A null anchor throws before the empty-text test, as in the line-anchored overload.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            EnsureOpen();
            line = null;

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            PdfLine[] lines;
            // This scans the same document-order list of matching lines, but IsAfter compares each
            // line with a segment.
            FindLines(searchFor, out lines);

            foreach (PdfLine currentLine in lines)
            {
                if (IsAfter(currentLine, searchAfter))
                {
                    line = currentLine;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Search for text and return the line where found.
        /// </summary>
        [Description("Search for text and return the line where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindLine(string searchFor, PdfWord searchAfter, out PdfLine line)
        {
            // A null anchor throws before the empty-text test.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            EnsureOpen();
            line = null;

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            PdfLine[] lines;
            // This scans the same document-order list of matching lines, and takes the first one
            // IsAfter places after the anchor word.
            FindLines(searchFor, out lines);

            foreach (PdfLine currentLine in lines)
            {
                if (IsAfter(currentLine, searchAfter))
                {
                    line = currentLine;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Search for text and return the lines where found.
        /// </summary>
        [Description("Search for text and return the lines where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindLines(string searchFor, out PdfLine[] lines)
        {
            // This covers page 1 through the last page. With zero pages, the called overload
            // throws instead of returning an empty result.
            EnsureOpen();
            return FindLines(searchFor, 1, mPages.Length, out lines);
        }

        /// <summary>
        /// Search for text and return the lines where found.
        /// </summary>
        [Description("Search for text and return the lines where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindLines(string searchFor, int startPage, out PdfLine[] lines)
        {
            // The end page is the last page, so any startPage past it makes the called overload
            // throw ArgumentException.
            EnsureOpen();
            return FindLines(searchFor, startPage, mPages.Length, out lines);
        }

        /// <summary>
        /// Search for text and return the lines where found.
        /// </summary>
        [Description("Search for text and return the lines where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindLines(string searchFor, int startPage, int endPage, out PdfLine[] lines)
        {
            EnsureOpen();

            // The out array is set before any check, so early false returns yield an empty array,
            // never null.
            lines = new PdfLine[0];

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            List<PdfLine> foundLines = new List<PdfLine>();

            // These checks run only for non-empty text. An empty searchFor returns false even when
            // the page range is invalid.
            if (startPage < 1)
                throw new ArgumentException("Start page must be at least 1.", "startPage");

            if (endPage > mPages.Length)
                throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage");

            if (startPage > endPage)
                throw new ArgumentException("Start page cannot be greater than end page.", "startPage");

            for (int i = startPage - 1; i < endPage; i++)
            {
                PdfPage currentPdfPage = mPages[i];
                // Every matching line in the range is collected in page order, then line order.
                // FindRelativeLine counts its occurrence against this order.
                foreach (PdfLine line in currentPdfPage.PdfLines)
                    if (FindString(line.Text, searchFor) >= 0)
                        foundLines.Add(line);
            }

            if (foundLines.Count > 0)
            {
                lines = foundLines.ToArray();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Search for text and return the lines where found.
        /// </summary>
        [Description("Search for text and return the lines where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindLines(string searchFor, PdfLine searchAfter, out PdfLine[] lines)
        {
            // A null anchor throws before the empty-text test; empty text returns false before
            // EnsureOpen.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            if (string.IsNullOrEmpty(searchFor))
            {
                lines = new PdfLine[0];
                return false;
            }

            EnsureOpen();

            // The set keeps the lines that pass IsAfter. Copying them out follows the set's
            // enumeration order, so document order is not guaranteed in the result.
            HashSet<PdfLine> localLines = new HashSet<PdfLine>();
            PdfLine[] allLines;
            // The whole document is searched, so every match on any page is a candidate before the
            // anchor filter.
            FindLines(searchFor, out allLines);

            foreach (PdfLine currentLine in allLines)
                if (IsAfter(currentLine, searchAfter))
                    localLines.Add(currentLine);

            if (localLines.Count == 0)
            {
                lines = new PdfLine[0];
                return false;
            }

            lines = new PdfLine[localLines.Count];
            localLines.CopyTo(lines);
            return true;
        }

        /// <summary>
        /// Search for text and return the lines where found.
        /// </summary>
        [Description("Search for text and return the lines where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindLines(string searchFor, PdfSegment searchAfter, out PdfLine[] lines)
        {
            // A null anchor throws first; empty text then returns an empty array and false.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            if (string.IsNullOrEmpty(searchFor))
            {
                lines = new PdfLine[0];
                return false;
            }

            EnsureOpen();

            // This collects matching lines that IsAfter places after the anchor segment, with the
            // same set-based result as the line-anchored overload.
            HashSet<PdfLine> localLines = new HashSet<PdfLine>();
            PdfLine[] allLines;
            FindLines(searchFor, out allLines);

            foreach (PdfLine currentLine in allLines)
                if (IsAfter(currentLine, searchAfter))
                    localLines.Add(currentLine);

            if (localLines.Count == 0)
            {
                lines = new PdfLine[0];
                return false;
            }

            lines = new PdfLine[localLines.Count];
            localLines.CopyTo(lines);
            return true;
        }

        /// <summary>
        /// Search for text and return the lines where found.
        /// </summary>
        [Description("Search for text and return the lines where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindLines(string searchFor, PdfWord searchAfter, out PdfLine[] lines)
        {
            // A null anchor throws first; empty text then returns an empty array and false.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            if (string.IsNullOrEmpty(searchFor))
            {
                lines = new PdfLine[0];
                return false;
            }

            EnsureOpen();

            // This collects matching lines that IsAfter places after the anchor word. A set holds
            // them, so duplicates are dropped and no order is guaranteed.
            HashSet<PdfLine> localLines = new HashSet<PdfLine>();
            PdfLine[] allLines;
            FindLines(searchFor, out allLines);

            foreach (PdfLine currentLine in allLines)
                if (IsAfter(currentLine, searchAfter))
                    localLines.Add(currentLine);

            if (localLines.Count == 0)
            {
                lines = new PdfLine[0];
                return false;
            }

            lines = new PdfLine[localLines.Count];
            localLines.CopyTo(lines);
            return true;
        }

        /// <summary>
        /// Search for text and return a line relative to the found line.
        /// </summary>
        [Description("Search for text and return a line relative to the found line.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindRelativeLine(string searchFor, int occurrence, int relativeLineOffset, out PdfLine line)
        {
            EnsureOpen();

            // line is cleared first, so every false return leaves it null.
            line = null;

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            PdfLine[] lines;
            // The occurrence counts over every matching line in the whole document, not per page,
            // and false is returned when nothing matches. For example, occurrence 1 is the first
            // match on the earliest page that has one.
            if (!FindLines(searchFor, out lines))
                return false;

            // occurrence is 1-based. Zero, negative values and values past the number of matches
            // return false, not an exception.
            if (occurrence < 1 || occurrence > lines.Length)
                return false;

            PdfLine foundLine = lines[occurrence - 1];
            // The line's 1-based PageNumber selects its page from mPages.
            PdfPage pageWithLine = mPages[foundLine.PageNumber - 1];

            int lineNumber = foundLine.LineNumber + relativeLineOffset;

            if (lineNumber < 1 || lineNumber > pageWithLine.LineCount)
                return false;

            line = pageWithLine.PdfLines[lineNumber - 1];
            return true;
        }

        /// <summary>
        /// Search for text and return the segment where found.
        /// </summary>
        [Description("Search for text and return the segment where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindSegment(string searchFor, out PdfSegment segment)
        {
            // This searches page 1 through the last page with the default strategy of the range
            // overload.
            EnsureOpen();
            return FindSegment(searchFor, 1, mPages.Length, out segment);
        }

        /// <summary>
        /// Search for text and return the segment where found.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Event)]
        public bool FindSegment(string searchFor, MatchingStrategy matchingStrategy, out PdfSegment segment)
        {
            // The caller's strategy is applied over the whole document. With zero pages, the range
            // check in the called overload throws.
            EnsureOpen();

            return FindSegment(searchFor, 1, mPages.Length, matchingStrategy, out segment);
        }

        /// <summary>
        /// Search for text and return the segment where found.
        /// </summary>
        [Description("Search for text and return the segment where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindSegment(string searchFor, int startPage, out PdfSegment segment)
        {
            // This searches from startPage to the last page with the Contains strategy.
            EnsureOpen();
            return FindSegment(searchFor, startPage, mPages.Length, out segment);
        }

        /// <summary>
        /// Search for text and return the segment where found.
        /// </summary>
        [Description("Search for text and return the segment where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindSegment(string searchFor, int startPage, int endPage, out PdfSegment segment)
        {
            EnsureOpen();
            // With no strategy given, Contains is used. This overload therefore tests text with
            // MatchString, not with the FindString test that FindLines and FindSegments use.
            return FindSegment(searchFor, startPage, endPage, MatchingStrategy.Contains, out segment);
        }

        /// <summary>
        /// Search for text and return the segment where found.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Event)]
        public bool FindSegment(string searchFor, int startPage, int endPage, MatchingStrategy matchingStrategy, out PdfSegment segment)
        {
            EnsureOpen();
            // segment is cleared first, so every false return leaves it null.
            segment = null;

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            if (startPage < 1)
                throw new ArgumentException("Start page must be at least 1.", "startPage");

            if (endPage > mPages.Length)
                throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage");

            if (startPage > endPage)
                throw new ArgumentException("Start page cannot be greater than end page.", "startPage");

            // These three varibles are meant to help in closest matching
            int closestLevenstein = -1;
            // maxDistance is derived from the length of the search text and caps how far a
            // segment's text may differ under Closest matching.
            int maxDistance = GetMaxLevensteinDistance(searchFor.Length);
            // closestLevenstein stays -1 until a segment within maxDistance is accepted.
            // closestSegment stays null under every other strategy.
            PdfSegment closestSegment = null;

            for (int i = startPage - 1; i < endPage; i++)
            {
                PdfPage currentPdfPage = mPages[i];

                foreach (PdfSegment currentSegment in currentPdfPage.PdfSegments)
                {
                    // Closest scores every segment in the range and keeps scanning. Every other
                    // strategy returns the first segment that MatchString accepts.
                    if (matchingStrategy == MatchingStrategy.Closest)
                    {
                        int segmentLevenstein = LevensteinDistance(searchFor, currentSegment.Text);

                        // If less than or equal to the max allowable distance
                        if (segmentLevenstein <= maxDistance)
                        {
                            // A strict less-than keeps the earlier segment on ties. With
                            // maxDistance 2 and distances 3, 1, 1, the first segment is rejected,
                            // the second is kept, and the third does not replace it.
                            if (closestLevenstein == -1 || segmentLevenstein < closestLevenstein)
                            {
                                closestLevenstein = segmentLevenstein;
                                closestSegment = currentSegment;
                            }
                        }
                    }
                    else if (MatchString(currentSegment.Text, searchFor, matchingStrategy))
                    {
                        segment = currentSegment;
                        return true;
                    }
                }
            }

            // If we used closest matching and found something, return it
            if (closestSegment != null)
            {
                segment = closestSegment;
                return true;
            }

            // This is reached when a non-Closest strategy matched nothing, or when Closest found
            // no segment within maxDistance.
            return false;
        }

        /// <summary>
        /// Search for text and return the segment where found.
        /// </summary>
        [Description("Search for text and return the segment where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindSegment(string searchFor, PdfLine searchAfter, out PdfSegment segment)
        {
            // A null anchor throws before the empty-text test and before EnsureOpen.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            EnsureOpen();
            segment = null;

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            PdfSegment[] segments;
            // Matching segments are gathered over the whole document in page-then-segment order.
            // The first one for which IsAfter holds against the anchor line is returned.
            FindSegments(searchFor, out segments);

            foreach (PdfSegment currentSegment in segments)
            {
                if (IsAfter(currentSegment, searchAfter))
                {
                    segment = currentSegment;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Search for text and return the first segment that occurs after the specified segment.
        /// </summary>
        [Description("Search for text and return the segment where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindSegment(string searchFor, PdfSegment searchAfter, out PdfSegment segment)
        {
            // A null anchor throws before the empty-text test and before EnsureOpen.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            EnsureOpen();
            segment = null;

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            PdfSegment[] segments;
            // This scans the same document-order list of matching segments, and returns the first
            // one IsAfter places after the anchor segment.
            FindSegments(searchFor, out segments);

            foreach (PdfSegment currentSegment in segments)
            {
                if (IsAfter(currentSegment, searchAfter))
                {
                    segment = currentSegment;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Search for text and return the segment where found.
        /// </summary>
        [Description("Search for text and return the segment where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindSegment(string searchFor, PdfWord searchAfter, out PdfSegment segment)
        {
            // A null anchor throws before the empty-text test and before EnsureOpen.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            EnsureOpen();
            segment = null;

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            PdfSegment[] segments;
            // This scans the same document-order list, and returns the first segment IsAfter
            // places after the anchor word.
            FindSegments(searchFor, out segments);

            foreach (PdfSegment currentSegment in segments)
            {
                if (IsAfter(currentSegment, searchAfter))
                {
                    segment = currentSegment;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Search for text and return the segments where found.
        /// </summary>
        [Description("Search for text and return the segments where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindSegments(string searchFor, out PdfSegment[] segments)
        {
            EnsureOpen();
            // This covers page 1 through the last page. With zero pages, the range check in the
            // called overload throws.
            return FindSegments(searchFor, 1, mPages.Length, out segments);
        }

        /// <summary>
        /// Search for text and return the segments where found.
        /// </summary>
        [Description("Search for text and return the segments where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindSegments(string searchFor, int startPage, out PdfSegment[] segments)
        {
            EnsureOpen();
            // The end page is the last page, so a startPage past it throws in the called overload.
            return FindSegments(searchFor, startPage, mPages.Length, out segments);
        }

        /// <summary>
        /// Search for text and return the segments where found.
        /// </summary>
        [Description("Search for text and return the segments where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindSegments(string searchFor, int startPage, int endPage, out PdfSegment[] segments)
        {
            EnsureOpen();

            // The out array is set first, so every false return yields an empty array.
            segments = new PdfSegment[0];

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            List<PdfSegment> foundSegments = new List<PdfSegment>();

            if (startPage < 1)
                throw new ArgumentException("Start page must be at least 1.", "startPage");

            if (endPage > mPages.Length)
                throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage");

            if (startPage > endPage)
                throw new ArgumentException("Start page cannot be greater than end page.", "startPage");

            for (int i = startPage - 1; i < endPage; i++)
            {
                PdfPage currentPdfPage = mPages[i];

                // Matching uses FindString directly, the same test as FindLines, not a
                // MatchingStrategy. Results keep page-then-segment order, which
                // FindRelativeSegment relies on for its occurrence count.
                foreach (PdfSegment segment in currentPdfPage.PdfSegments)
                    if (FindString(segment.Text, searchFor) >= 0)
                        foundSegments.Add(segment);
            }

            if (foundSegments.Count > 0)
            {
                segments = foundSegments.ToArray();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Search for text and return the segments where found.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Event)]
        public bool FindSegments(string searchFor, int startPage, int endPage, MatchingStrategy matchingStrategy, out PdfSegment[] segments)
        {
            // A null anchor is passed, so the private overload applies no IsAfter filter.
            return FindSegments(searchFor, startPage, endPage, matchingStrategy, null, out segments);
        }

        // Only segments after searchAfter take part in the search, when it is given.
        private bool FindSegments(string searchFor, int startPage, int endPage, MatchingStrategy matchingStrategy, PdfSegment searchAfter, out PdfSegment[] segments)
        {

            EnsureOpen();

            // The out array is set first, so every false return yields an empty array.
            segments = new PdfSegment[0];

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            // These checks run only for non-empty text, as in the other range searches.
            if (startPage < 1)
                throw new ArgumentException("Start page must be at least 1.", "startPage");

            if (endPage > mPages.Length)
                throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage");

            if (startPage > endPage)
                throw new ArgumentException("Start page cannot be greater than end page.", "startPage");

            // These three varibles are meant to help in closest matching
            int closestLevenstein = -1;
            // Unlike the single-segment search, Closest here keeps every segment tied at the best
            // distance. A set holds them, and it also collects all matches for the other
            // strategies.
            int maxDistance = GetMaxLevensteinDistance(searchFor.Length);
            HashSet<PdfSegment> hashSegments = new HashSet<PdfSegment>();

            for (int i = startPage - 1; i < endPage; i++)
            {
                PdfPage currentPdfPage = mPages[i];

                foreach (PdfSegment currentSegment in currentPdfPage.PdfSegments)
                {
                    // The anchor filter runs before any scoring. Under Closest, only segments
                    // after searchAfter compete for the smallest distance.
                    if (searchAfter != null && !IsAfter(currentSegment, searchAfter))
                        continue;

                    if (matchingStrategy == MatchingStrategy.Closest)
                    {
                        int segmentLevenstein = LevensteinDistance(searchFor, currentSegment.Text);

                        // If less than or equal to the max allowable distance
                        if (segmentLevenstein <= maxDistance)
                        {
                            // A strictly smaller distance clears the set and starts over, and an
                            // equal distance joins it. With maxDistance 2 and distances 2, 1, 1,
                            // 3: the first segment is added, then replaced by the second, the
                            // third joins, and the fourth is skipped. The result is the second and
                            // third segments.
                            if (closestLevenstein == -1 || segmentLevenstein < closestLevenstein)
                            {
                                hashSegments.Clear();
                                closestLevenstein = segmentLevenstein;
                                hashSegments.Add(currentSegment);
                            }
                            else if (segmentLevenstein == closestLevenstein)
                            {
                                hashSegments.Add(currentSegment);
                            }
                        }
                    }
                    else if (MatchString(currentSegment.Text, searchFor, matchingStrategy))
                    {
                        // Non-Closest strategies collect every segment MatchString accepts, with
                        // no early return.
                        hashSegments.Add(currentSegment);
                    }
                }
            }

            // If anything was found, return it
            if (hashSegments.Count > 0)
            {
                // The array follows the set's enumeration order, which HashSet does not define.
                segments = hashSegments.ToArray();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Search for text and return the segments where found.
        /// </summary>
        [Description("Search for text and return the segments where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindSegments(string searchFor, PdfLine searchAfter, out PdfSegment[] segments)
        {
            // A null anchor throws first; empty text then returns an empty array and false.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            if (string.IsNullOrEmpty(searchFor))
            {
                segments = new PdfSegment[0];
                return false;
            }

            EnsureOpen();

            HashSet<PdfSegment> localSegments = new HashSet<PdfSegment>();
            PdfSegment[] allSegments;
            // All segments in the document that hold a FindString match are gathered, then
            // filtered by IsAfter against the anchor line.
            FindSegments(searchFor, out allSegments);

            foreach (PdfSegment currentSegment in allSegments)
                if (IsAfter(currentSegment, searchAfter))
                    localSegments.Add(currentSegment);

            if (localSegments.Count == 0)
            {
                segments = new PdfSegment[0];
                return false;
            }

            segments = new PdfSegment[localSegments.Count];
            localSegments.CopyTo(segments);
            return true;
        }

        /// <summary>
        /// Search for text and return the segments where found.
        /// </summary>
        [Description("Search for text and return the segments where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindSegments(string searchFor, PdfSegment searchAfter, out PdfSegment[] segments)
        {
            // A null anchor throws first; empty text then returns an empty array and false.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            if (string.IsNullOrEmpty(searchFor))
            {
                segments = new PdfSegment[0];
                return false;
            }

            EnsureOpen();

            HashSet<PdfSegment> localSegments = new HashSet<PdfSegment>();
            PdfSegment[] allSegments;
            // All FindString matches in the document are gathered, then only those IsAfter places
            // after the anchor segment are kept.
            FindSegments(searchFor, out allSegments);

            foreach (PdfSegment currentSegment in allSegments)
                if (IsAfter(currentSegment, searchAfter))
                    localSegments.Add(currentSegment);

            if (localSegments.Count == 0)
            {
                segments = new PdfSegment[0];
                return false;
            }

            segments = new PdfSegment[localSegments.Count];
            localSegments.CopyTo(segments);
            return true;
        }

        /// <summary>
        /// Search for text and return the segments where found.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Event)]
        public bool FindSegments(string searchFor, PdfSegment searchAfter, MatchingStrategy matchingStrategy, out PdfSegment[] segments)
        {
            // A null anchor throws before the empty-text test and before EnsureOpen.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            if (string.IsNullOrEmpty(searchFor))
            {
                segments = new PdfSegment[0];
                return false;
            }

            EnsureOpen();

            HashSet<PdfSegment> localSegments = new HashSet<PdfSegment>();
            PdfSegment[] allSegments;
            // The search starts at the anchor's page, so earlier pages are never scanned, and the
            // anchor is also passed for filtering inside the search. If the anchor's PageNumber is
            // below 1 or past the last page, the range checks throw ArgumentException.
            FindSegments(searchFor, searchAfter.PageNumber, mPages.Length, matchingStrategy, searchAfter, out allSegments);

            foreach (PdfSegment currentSegment in allSegments)
                if (IsAfter(currentSegment, searchAfter))
                    localSegments.Add(currentSegment);

            if (localSegments.Count == 0)
            {
                segments = new PdfSegment[0];
                return false;
            }

            segments = new PdfSegment[localSegments.Count];
            localSegments.CopyTo(segments);
            return true;
        }

        /// <summary>
        /// Search for text and return the segments where found.
        /// </summary>
        [Description("Search for text and return the segments where found.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindSegments(string searchFor, PdfWord searchAfter, out PdfSegment[] segments)
        {
            // A null anchor throws first; empty text then returns an empty array and false.
            if (searchAfter == null)
                throw new ArgumentNullException("searchAfter");

            if (string.IsNullOrEmpty(searchFor))
            {
                segments = new PdfSegment[0];
                return false;
            }

            EnsureOpen();

            HashSet<PdfSegment> localSegments = new HashSet<PdfSegment>();
            PdfSegment[] allSegments;
            // All FindString matches in the document are gathered, then only those IsAfter places
            // after the anchor word are kept.
            FindSegments(searchFor, out allSegments);

            foreach (PdfSegment currentSegment in allSegments)
                if (IsAfter(currentSegment, searchAfter))
                    localSegments.Add(currentSegment);

            if (localSegments.Count == 0)
            {
                segments = new PdfSegment[0];
                return false;
            }

            segments = new PdfSegment[localSegments.Count];
            localSegments.CopyTo(segments);
            return true;
        }

        /// <summary>
        /// Search for text and return a segment relative to the found segment.
        /// </summary>
        [Description("Search for text and return a segment relative to the found segment.")]
        [MemberVisibility(MemberVisibilityLevel.Action)]
        public bool FindRelativeSegment(string searchFor, int occurrence, int relativeSegmentOffset, out PdfSegment segment)
        {
            EnsureOpen();

            // segment is cleared first, so every false return leaves it null.
            segment = null;

            // If the search text is empty, return false.
            if (string.IsNullOrEmpty(searchFor))
                return false;

            PdfSegment[] segments;
            // The occurrence counts over every segment in the document whose text holds a
            // FindString match, in page order and then segment order. False is returned when there
            // is none.
            if (!FindSegments(searchFor, out segments))
                return false;

            // occurrence is 1-based. Zero, negative values and values past the number of matches
            // return false.
            if (occurrence < 1 || occurrence > segments.Length)
                return false;

            PdfSegment foundSegment = segments[occurrence - 1];
            PdfPage pageWithSegment = mPages[foundSegment.PageNumber - 1];

            // The offset stays on the matched segment's page, and SegmentNumber is treated as a
            // 1-based position in PdfSegments. SegmentNumber 4 with offset 1 gives segment 5, read
            // from PdfSegments[4]. A result below 1 or above the page's SegmentCount returns
            // false.
            int segmentNumber = foundSegment.SegmentNumber + relativeSegmentOffset;

            if (segmentNumber < 1 || segmentNumber > pageWithSegment.SegmentCount)
                return false;

            segment = pageWithSegment.PdfSegments[segmentNumber - 1];
            return true;
        }
    }
}
