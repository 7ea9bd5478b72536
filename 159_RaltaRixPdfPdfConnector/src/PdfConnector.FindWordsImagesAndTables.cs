/*
 * Searches the text, images, drawn tables and annotations held in the already-parsed pages of an
 * open document. Every public entry point first calls EnsureOpen and then reads the per-page model
 * in mPages, where page N is stored at index N - 1. Most methods come in a family of overloads:
 * the short forms fill in the first or last page and call the full form, which checks the page
 * range and does the work. The relative "after" searches first run the whole-document word search
 * and then filter its hits with IsAfter. Results come back through out parameters, and the bool
 * return says whether anything was found.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using RaltaRix.Pdf.PdfConnector;
using RaltaRix.Diagnostics;
using RaltaRix.Utility;
using System.Security;
using RaltaRix.TypeManagement;
using RaltaRix.Serialization;
using System.Collections.Generic;


namespace RaltaRix.Pdf.PdfConnector
{
	/// <summary>
	/// PdfConnector provides access to PDF files.
	/// </summary>
	public partial class PdfConnector : Component, IPdfConnector, IPostInitialization
	{
		/// <summary>
		/// Walks forward from the segment after the given one and joins, with single spaces, the
		/// text of every segment that lies wholly inside the result column. It stops at the first
		/// segment that instead lies wholly inside the source column. Segment numbers are 1-based,
		/// so for segment 3 the loop reads PdfSegments[3], PdfSegments[4] and so on up to the
		/// page's last segment. A segment inside neither column is skipped without ending the scan.
		/// </summary>
		[Description("Get text assuming columnar data.")]
		[MemberVisibility(MemberVisibilityLevel.None)]
		public bool GetColumnText(PdfSegment segment, float sourceLeft, float sourceRight, float resultLeft, float resultRight, out string result)
		{
			// The null check comes before EnsureOpen, so a null segment throws
			// ArgumentNullException even when no document is open.
			if (segment == null) { throw new ArgumentNullException("segment"); }
			EnsureOpen();
			result = String.Empty;

			// PageNumber is 1-based, so this picks the segment's own page; the scan never moves
			// onto another page.
			PdfPage page = mPages[segment.PageNumber - 1];
			for (int i = segment.SegmentNumber + 1; i <= page.SegmentCount; i++)
			{
				PdfSegment testSegment = page.PdfSegments[i - 1];
				// The result column is tested first, so a segment that fits both column ranges is
				// added to the text rather than ending the scan.
				if (testSegment.Left >= resultLeft && testSegment.Right <= resultRight)
				{
					if (result.Length > 0) { result = result + " "; }
					result = result + testSegment.Text;
				}
				else if (testSegment.Left >= sourceLeft && testSegment.Right <= sourceRight) { break; }
			}

			// Returns false, with result left as the empty string, when no segment fell inside the
			// result column.
			if (result.Length == 0) { return false; }
			return true;
		}

		[Description("Search for text and return the word where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindWord(String searchFor, out PdfWord word)
		{
			EnsureOpen();
			// Searches every page, from 1 through mPages.Length.
			return FindWord(searchFor, 1, mPages.Length, out word);
		}

		[Description("Search for text and return the word where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindWord(String searchFor, int startPage, out PdfWord word)
		{
			EnsureOpen();
			// Searches from startPage through the last page; startPage is checked by the full
			// overload.
			return FindWord(searchFor, startPage, mPages.Length, out word);
		}

		[Description("Search for text and return the word where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindWord(String searchFor, int startPage, int endPage, out PdfWord word)
		{
			EnsureOpen();
			word = null;
			// An empty or null search string returns false before the page range is checked, so
			// bad page numbers raise no exception in that case.
			if (String.IsNullOrEmpty(searchFor)) { return false; }
			if (startPage < 1) { throw new ArgumentException("Start page must be at least 1.", "startPage"); }
			if (endPage > mPages.Length) { throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage"); }
			if (startPage > endPage) { throw new ArgumentException("Start page cannot be greater than end page.", "startPage"); }
			// The 1-based page range becomes 0-based indices. For pages 2..3 the loop visits
			// indices 1 and 2, since endPage itself is the exclusive bound.
			for (int pageIndex = startPage - 1; pageIndex < endPage; pageIndex++)
			{
				PdfPage page = mPages[pageIndex];
				foreach (PdfWord pageWord in page.PdfWords)
				{
					// A non-negative position from FindString counts as a hit, so a word only has
					// to contain searchFor somewhere. The first hit in page order, then word
					// order, is returned.
					int pos = FindString(pageWord.Text, searchFor);
					if (pos >= 0)
					{
						word = pageWord;
						return true;
					}
				}
			}

			return false;
		}
		[Description("Search for text and return the word where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindWord(String searchFor, PdfLine searchAfter, out PdfWord word)
		{
			if (searchAfter == null) { throw new ArgumentNullException("searchAfter"); }
			EnsureOpen();
			word = null;
			if (String.IsNullOrEmpty(searchFor)) { return false; }
			PdfWord[] pdfWords;
			// The return value is ignored here because FindWords always sets an empty array when
			// it finds nothing, so the loop simply runs zero times.
			FindWords(searchFor, out pdfWords);

			foreach (PdfWord wordToTest in pdfWords)
			{
				// Hits arrive in page and word order, so the first one that IsAfter accepts
				// relative to the line is the one returned.
				if (IsAfter(wordToTest, searchAfter))
				{
					word = wordToTest;
					return true;
				}
			}

			return false;
		}
		[Description("Search for text and return the word where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindWord(String searchFor, PdfSegment searchAfter, out PdfWord word)
		{
			if (searchAfter == null) { throw new ArgumentNullException("searchAfter"); }
			EnsureOpen();
			word = null;
			if (String.IsNullOrEmpty(searchFor)) { return false; }
			PdfWord[] pdfWords;
			FindWords(searchFor, out pdfWords);

			foreach (PdfWord wordToTest in pdfWords)
			{
				// Same approach as the line-based overload, but each hit is placed relative to a
				// segment.
				if (IsAfter(wordToTest, searchAfter))
				{
					word = wordToTest;
					return true;
				}
			}

			return false;
		}
		[Description("Search for text and return the word where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindWord(String searchFor, PdfWord searchAfter, out PdfWord word)
		{
			if (searchAfter == null) { throw new ArgumentNullException("searchAfter"); }
			EnsureOpen();
			word = null;
			if (String.IsNullOrEmpty(searchFor)) { return false; }
			PdfWord[] pdfWords;
			FindWords(searchFor, out pdfWords);

			foreach (PdfWord wordToTest in pdfWords)
			{
				// Same approach again, with each hit placed relative to another word. If
				// searchAfter also contains searchFor, it is itself one of the hits tested here.
				if (IsAfter(wordToTest, searchAfter))
				{
					word = wordToTest;
					return true;
				}
			}

			return false;
		}

		[Description("Search for text and return the words where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindWords(String searchFor, out PdfWord[] words)
		{
			EnsureOpen();
			return FindWords(searchFor, 1, mPages.Length, out words);
		}

		[Description("Search for text and return the words where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindWords(String searchFor, int startPage, out PdfWord[] words)
		{
			EnsureOpen();
			return FindWords(searchFor, startPage, mPages.Length, out words);
		}

		[Description("Search for text and return the words where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindWords(String searchFor, int startPage, int endPage, out PdfWord[] words)
		{
			EnsureOpen();
			// The out array is set to empty before any check that can return or throw, so callers
			// never receive null from this overload.
			words = new PdfWord[0];
			if (String.IsNullOrEmpty(searchFor)) { return false; }
			List<PdfWord> wordList = new List<PdfWord>();
			if (startPage < 1) { throw new ArgumentException("Start page must be at least 1.", "startPage"); }
			if (endPage > mPages.Length) { throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage"); }
			if (startPage > endPage) { throw new ArgumentException("Start page cannot be greater than end page.", "startPage"); }
			for (int pageIndex = startPage - 1; pageIndex < endPage; pageIndex++)
			{
				PdfPage page = mPages[pageIndex];
				foreach (PdfWord pageWord in page.PdfWords)
				{
					int pos = FindString(pageWord.Text, searchFor);
					// Each matching word is added once, in page order and then in the page's word
					// order.
					if (pos >= 0) { wordList.Add(pageWord); }
				}
			}

			if (wordList.Count > 0)
			{
				words = wordList.ToArray();
				return true;
			}

			return false;
		}
		[Description("Search for text and return the words where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindWords(String searchFor, PdfLine searchAfter, out PdfWord[] words)
		{
			if (searchAfter == null) { throw new ArgumentNullException("searchAfter"); }
			// Unlike the single-word overloads, an empty search string returns here before
			// EnsureOpen is called.
			if (String.IsNullOrEmpty(searchFor)) { words = new PdfWord[0]; return false; }
			EnsureOpen();
			// The set keeps each matching word only once; the output order comes from enumerating
			// the set.
			var uniqueWords = new HashSet<PdfWord>();
			PdfWord[] pdfWords;
			FindWords(searchFor, out pdfWords);

			foreach (PdfWord wordToTest in pdfWords)
			{
				if (IsAfter(wordToTest, searchAfter)) { uniqueWords.Add(wordToTest); }
			}

			// When no hit lies after searchAfter, the result is an empty array and false, never
			// null.
			if (uniqueWords.Count == 0) { words = new PdfWord[0]; return false; }
			words = new PdfWord[uniqueWords.Count];
			// The array is sized to the set's count beforehand, so CopyTo fills it exactly.
			uniqueWords.CopyTo(words);
			return true;
		}
		[Description("Search for text and return the words where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindWords(String searchFor, PdfSegment searchAfter, out PdfWord[] words)
		{
			if (searchAfter == null) { throw new ArgumentNullException("searchAfter"); }
			if (String.IsNullOrEmpty(searchFor)) { words = new PdfWord[0]; return false; }
			EnsureOpen();
			var uniqueWords = new HashSet<PdfWord>();
			PdfWord[] pdfWords;
			FindWords(searchFor, out pdfWords);

			foreach (PdfWord wordToTest in pdfWords)
			{
				// Same filtering as the line-based overload, but each hit is placed relative to a
				// segment.
				if (IsAfter(wordToTest, searchAfter)) { uniqueWords.Add(wordToTest); }
			}

			if (uniqueWords.Count == 0) { words = new PdfWord[0]; return false; }
			words = new PdfWord[uniqueWords.Count];
			uniqueWords.CopyTo(words);
			return true;
		}
		[Description("Search for text and return the words where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindWords(String searchFor, PdfWord searchAfter, out PdfWord[] words)
		{
			if (searchAfter == null) { throw new ArgumentNullException("searchAfter"); }
			if (String.IsNullOrEmpty(searchFor)) { words = new PdfWord[0]; return false; }
			EnsureOpen();
			var uniqueWords = new HashSet<PdfWord>();
			PdfWord[] pdfWords;
			FindWords(searchFor, out pdfWords);

			foreach (PdfWord wordToTest in pdfWords)
			{
				// Same filtering as the line-based overload, but each hit is placed relative to
				// another word.
				if (IsAfter(wordToTest, searchAfter)) { uniqueWords.Add(wordToTest); }
			}

			if (uniqueWords.Count == 0) { words = new PdfWord[0]; return false; }
			words = new PdfWord[uniqueWords.Count];
			uniqueWords.CopyTo(words);
			return true;
		}

		[Description("Search for text and return a word relative to the found word.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindRelativeWord(String searchFor, int occurrence, int relativeWordOffset, out PdfWord word)
		{
			EnsureOpen();
			word = null;
			if (String.IsNullOrEmpty(searchFor)) { return false; }
			PdfWord[] words;
			// Finds every containing word in the whole document; occurrence then picks one of
			// them, counting from 1.
			if (!FindWords(searchFor, out words)) { return false; }
			// An occurrence of 0, a negative occurrence, or one past the number of hits returns
			// false rather than throwing.
			if (occurrence < 1 || occurrence > words.Length) { return false; }
			PdfWord findWord = words[occurrence - 1];

			PdfPage page = mPages[findWord.PageNumber - 1];
			// The offset counts words on the hit's own page and never crosses onto another page.
			// Example: the hit is word 10 on page 3 and the offset is -1, which gives word 9 of
			// page 3. An offset of 0 returns the hit itself.
			int wordNumber = findWord.WordNumber + relativeWordOffset;
			// A target before the first word or past page.WordCount returns false.
			if (wordNumber < 1 || wordNumber > page.WordCount) { return false; }
			word = page.PdfWords[wordNumber - 1];
			return true;
		}

		[Description("Search for text and return the phrase where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindPhrase(String searchFor, out PdfPhrase phrase)
		{
			EnsureOpen();
			// Searches every page for the first line that contains the phrase.
			return FindPhrase(searchFor, 1, mPages.Length, out phrase);
		}

		[Description("Search for text and return the phrase where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindPhrase(String searchFor, int startPage, out PdfPhrase phrase)
		{
			EnsureOpen();
			// Searches from startPage through the last page.
			return FindPhrase(searchFor, startPage, mPages.Length, out phrase);
		}

		[Description("Search for text and return the phrase where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindPhrase(String searchFor, int startPage, int endPage, out PdfPhrase phrase)
		{
			EnsureOpen();
			phrase = null;
			if (startPage < 1) { throw new ArgumentException("Start page must be at least 1.", "startPage"); }
			if (endPage > mPages.Length) { throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage"); }
			if (startPage > endPage) { throw new ArgumentException("Start page cannot be greater than end page.", "startPage"); }
			// Unlike FindWord, the page range is validated before the empty-string check, so bad
			// page numbers throw even for an empty search string.
			if (String.IsNullOrEmpty(searchFor)) { return false; }

			for (int pageIndex = startPage - 1; pageIndex < endPage; pageIndex++)
			{
				PdfPage page = mPages[pageIndex];
				foreach (PdfLine pageLine in page.PdfLines)
				{
					// Matching is done against each line's full text, so a phrase can span several
					// words within one line but never runs from one line to the next.
					int pos = FindString(pageLine.Text, searchFor);
					if (pos >= 0)
					{
						double top = Single.MaxValue;
						double right = 0, bottom = 0;
						double left = Single.MaxValue;
						// Each matched character is expected to have a LinePart at the same index
						// as in the line's text, so pos + i addresses the i-th matched character.
						// The loop keeps the running minima (seeded with Single.MaxValue) and
						// maxima (seeded with 0) of those parts' coordinates.
						for (int i = 0; i < searchFor.Length; i++)
						{
							top = Math.Min(top, pageLine.LineParts[pos + i].Pos.Left);
							right = Math.Max(right, pageLine.LineParts[pos + i].Pos.Right);
							bottom = Math.Max(bottom, pageLine.LineParts[pos + i].Pos.Top);
							left = Math.Min(left, pageLine.LineParts[pos + i].Pos.Bottom);
						}

						// Only the first hit in the range is returned; the bounds are narrowed
						// back to float for PdfPhrase.
						phrase = new PdfPhrase(searchFor, pageLine.PageNumber, (float)top, (float)right, (float)bottom, (float)left);
						return true;
					}
				}
			}

			return false;
		}
		[Description("Search for text and return the phrases where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindPhrases(String searchFor, out PdfPhrase[] phrases)
		{
			EnsureOpen();
			// Collects the phrase hits on every page.
			return FindPhrases(searchFor, 1, mPages.Length, out phrases);
		}

		[Description("Search for text and return the phrases where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindPhrases(String searchFor, int startPage, out PdfPhrase[] phrases)
		{
			EnsureOpen();
			// Collects the hits from startPage through the last page.
			return FindPhrases(searchFor, startPage, mPages.Length, out phrases);
		}

		[Description("Search for text and return the phrases where found.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool FindPhrases(String searchFor, int startPage, int endPage, out PdfPhrase[] phrases)
		{
			EnsureOpen();
			// The out array is empty before validation, so a thrown exception or a miss never
			// leaves it null.
			phrases = new PdfPhrase[0];
			List<PdfPhrase> phraseList = new List<PdfPhrase>();
			if (startPage < 1) { throw new ArgumentException("Start page must be at least 1.", "startPage"); }
			if (endPage > mPages.Length) { throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage"); }
			if (startPage > endPage) { throw new ArgumentException("Start page cannot be greater than end page.", "startPage"); }
			if (String.IsNullOrEmpty(searchFor)) { return false; }

			for (int pageIndex = startPage - 1; pageIndex < endPage; pageIndex++)
			{
				PdfPage page = mPages[pageIndex];
				foreach (PdfLine pageLine in page.PdfLines)
				{
					// Starting at -1 and adding one before each search makes the first search
					// begin at index 0. Each later search begins one character past the previous
					// hit, so overlapping hits are each reported: "aa" in "aaa" is found at 0 and
					// again at 1.
					int pos = -1;
					while (true)
					{
						pos++;
						pos = FindString(pageLine.Text, searchFor, pos);
						// A negative position means no further hit on this line, and the scan
						// moves to the next line.
						if (pos < 0) { break; }
						double top = Single.MaxValue;
						double right = 0, bottom = 0;
						double left = Single.MaxValue;
						// Builds the bounds the same way as FindPhrase, from the LineParts at the
						// matched character positions.
						for (int i = 0; i < searchFor.Length; i++)
						{
							top = Math.Min(top, pageLine.LineParts[pos + i].Pos.Left);
							right = Math.Max(right, pageLine.LineParts[pos + i].Pos.Right);
							bottom = Math.Max(bottom, pageLine.LineParts[pos + i].Pos.Top);
							left = Math.Min(left, pageLine.LineParts[pos + i].Pos.Bottom);
						}

						PdfPhrase phrase = new PdfPhrase(searchFor, pageLine.PageNumber, (float)top, (float)right, (float)bottom, (float)left);
						// Hits are collected in page order, then line order, then position within
						// the line.
						phraseList.Add(phrase);
					}
				}
			}

			if (phraseList.Count > 0)
			{
				phrases = phraseList.ToArray();
				return true;
			}

			return false;
		}

		[Description("Get the first found image.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool GetImage(out Image image)
		{
			EnsureOpen();
			// Looks for the first image anywhere in the document.
			return GetImage(1, mPages.Length, out image);
		}

		[Description("Get the first found image.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool GetImage(int startPage, out Image image)
		{
			EnsureOpen();
			// Looks from startPage through the last page.
			return GetImage(startPage, mPages.Length, out image);
		}

		[Description("Get the first found image.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool GetImage(int startPage, int endPage, out Image image)
		{
			EnsureOpen();
			image = null;
			if (startPage < 1) { throw new ArgumentException("Start page must be at least 1.", "startPage"); }
			if (endPage > mPages.Length) { throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage"); }
			if (startPage > endPage) { throw new ArgumentException("Start page cannot be greater than end page.", "startPage"); }
			for (int pageIndex = startPage - 1; pageIndex < endPage; pageIndex++)
			{
				PdfPage page = mPages[pageIndex];
				// Pages are visited in order, and the first image of the first page that has any
				// is returned; later images on that page are never considered.
				if (page.ImageCount > 0)
				{
					image = page.Images[0];
					return true;
				}
			}

			return false;
		}

		[Description("Get all found images.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool GetImages(out Image[] images)
		{
			EnsureOpen();
			return GetImages(1, mPages.Length, out images);
		}

		[Description("Get all found images.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool GetImages(int startPage, out Image[] images)
		{
			EnsureOpen();
			return GetImages(startPage, mPages.Length, out images);
		}

		[Description("Get all found images.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool GetImages(int startPage, int endPage, out Image[] images)
		{
			EnsureOpen();
			List<Image> imageList = new List<Image>();
			// The empty default only matters if validation throws; on success the array is
			// replaced by the collected list.
			images = new Image[0];
			if (startPage < 1) { throw new ArgumentException("Start page must be at least 1.", "startPage"); }
			if (endPage > mPages.Length) { throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage"); }
			if (startPage > endPage) { throw new ArgumentException("Start page cannot be greater than end page.", "startPage"); }
			for (int pageIndex = startPage - 1; pageIndex < endPage; pageIndex++)
			{
				PdfPage page = mPages[pageIndex];
				// Every image on every page in range is added, in page order.
				imageList.AddRange(page.Images);
			}

			images = imageList.ToArray();
			// A range with no images still returns an empty array, never null, together with
			// false.
			return imageList.Count > 0;
		}

		[Description("Get the first found table.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetTable(out DataTable table, TableFill tableFill)
		{
			EnsureOpen();
			// The defaults are: all pages, no start text (so the first table is taken), no page
			// spanning, no bottom distance and no end texts.
			return GetTable(out table, tableFill, 1, mPages.Length, "", false, 0, new string[0]);
		}

		[Description("Get the first found table.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetTable(out DataTable table, TableFill tableFill, String startText, bool canSpanPages, int distanceFromBottom, params string[] endText)
		{
			EnsureOpen();
			// Searches all pages for the table below startText, and lets the caller enable
			// spanning and its stop conditions.
			return GetTable(out table, tableFill, 1, mPages.Length, startText, canSpanPages, distanceFromBottom, endText);
		}

		[Description("Get the first found table.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetTable(out DataTable table, TableFill tableFill, int startPage)
		{
			EnsureOpen();
			// Takes the first drawn table found from startPage onward, without spanning.
			return GetTable(out table, tableFill, startPage, mPages.Length, "", false, 0, new string[0]);
		}

		[Description("Get the first found table.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetTable(out DataTable table, TableFill tableFill, int startPage, String startText, bool canSpanPages, int distanceFromBottom, params string[] endText)
		{
			EnsureOpen();
			// Same as the overload above, but the search begins at startPage.
			return GetTable(out table, tableFill, startPage, mPages.Length, startText, canSpanPages, distanceFromBottom, endText);
		}

		[Description("Get the first found table.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetTable(out DataTable table, TableFill tableFill, int startPage, int endPage)
		{
			EnsureOpen();
			// Takes the first drawn table within the given page range, without spanning.
			return GetTable(out table, tableFill, startPage, endPage, "", false, 0, new string[0]);
		}

		[Description("Get the first found table.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetTable(out DataTable table, TableFill tableFill, int startPage, int endPage, String startText, bool canSpanPages, int distanceFromBottom, params string[] endText)
		{
			EnsureOpen();
			// Adds a startTableOffset of 0, so without start text the first table on the page is
			// used.
			return GetTable(out table, tableFill, startPage, endPage, startText, 0, canSpanPages, distanceFromBottom, endText);
		}

		[MemberVisibility(MemberVisibilityLevel.None)]
		public bool GetTable(out DataTable table, TableFill tableFill, int startPage, int endPage, String startText, int startTableOffset, bool canSpanPages, int distanceFromBottom, params string[] endText)
		{
			EnsureOpen();
			// Adds a startRowOffset of 0 and turns off row splitting; both are then passed on to
			// the table conversion.
			return GetTable(out table, tableFill, startPage, endPage, startText, startTableOffset, canSpanPages, distanceFromBottom, 0, false, endText);
		}

		[MemberVisibility(MemberVisibilityLevel.None)]
		public bool GetTable(out DataTable table, TableFill tableFill, int startPage, int endPage, String startText, int startTableOffset, bool canSpanPages, int distanceFromBottom, int startRowOffset, bool splitRows, params string[] endText)
		{
			EnsureOpen();
			table = null;
			if (startPage < 1) { throw new ArgumentException("Start page must be at least 1.", "startPage"); }
			if (endPage > mPages.Length) { throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage"); }
			if (startPage > endPage) { throw new ArgumentException("Start page cannot be greater than end page.", "startPage"); }

			PdfPage page = null;
			DrawnTable drawnTable = null;
			int pageNumber = 0;

			// Only pages that hold drawn tables are examined. The loop stops at the first such
			// page where a table is chosen or where the start text is found.
			for (int pageIndex = startPage - 1; pageIndex < endPage; pageIndex++)
			{
				page = mPages[pageIndex];
				if (page.DrawnTables.Count > 0)
				{
					pageNumber = pageIndex + 1;
					// With no start text, the choice is fixed to the first page that has tables:
					// startTableOffset indexes that page's tables, and later pages are never
					// tried.
					if (String.IsNullOrWhiteSpace(startText))
					{
						// An offset beyond that page's tables returns false at once instead of
						// moving on to the next page.
						if (startTableOffset >= page.DrawnTables.Count) { return false; } // don't go past the end of the table collection
						drawnTable = page.DrawnTables[startTableOffset];
						break;
					}

					PdfSegment segment;
					// Pages that have tables but lack the start text are skipped. Once the text is
					// found, the search ends on that page, and the first table that passes the
					// position test against the found segment is chosen.
					if (page.FindSegment(startText, out segment))
					{
						foreach (DrawnTable testTable in page.DrawnTables)
						{
							double top = testTable.Cells[0].BottomRight.Y;
							// A table is chosen when the Y of the bottom-right corner of its first
							// cell is less than the segment's Bottom.
							if (top < segment.Bottom)
							{
								drawnTable = testTable;
								break;
							}
						}
						// This break happens even when no table passed the test, which leaves
						// drawnTable null and makes the method return false below.
						break;
					}
				}
			}

			// Returns false with table still null when no table was chosen within the range.
			if (page == null || drawnTable == null) { return false; }

			// easy decision at this point since we have no plans to span pages
			if (canSpanPages == false)
			{
				// Without spanning, the chosen table alone is converted. startRowOffset and
				// splitRows are passed through to the conversion.
				table = DrawnTableToDataTable(drawnTable, tableFill, ref startRowOffset, splitRows);
				return true;
			}
			// another easy decision since this isn't the last table on the page
			if (drawnTable != page.DrawnTables[page.DrawnTables.Count - 1])
			{
				table = DrawnTableToDataTable(drawnTable, tableFill, ref startRowOffset, splitRows);
				return true;
			}

			// check for more tables on following pages
			int startPageIndex = pageNumber;
			page = mPages[startPageIndex - 1];
			table = DrawnTableToDataTable(drawnTable, tableFill, ref startRowOffset, splitRows);
			// startDrawnTable always refers to the most recent piece of the table. The
			// bottom-distance test reads its last cell, while the end-text test reads the current
			// page.
			DrawnTable startDrawnTable = drawnTable;
			while (true)
			{
				// see if end text in this table
				if (distanceFromBottom > 0)
				{
					// With a positive distanceFromBottom, the table stops when the Y of the
					// top-left corner of the current piece's last cell is below that distance.
					if (distanceFromBottom > startDrawnTable.Cells[startDrawnTable.Cells.Count - 1].TopLeft.Y) { return true; }
				}
				if (endText.Length > 0)
				{
					foreach (String s in endText)
					{
						PdfSegment segment;
						// Any one of the end texts found anywhere on the current page ends the
						// table, including text on the page where the table started.
						if (page.FindSegment(s, out segment))
						{
							return true;
						}
					}
				}

				// end of the cycle, get out of here
				if (startPageIndex == mPages.Length) { return true; }

				// move to the next page
				startPageIndex++;
				page = mPages[startPageIndex - 1];

				// no tables, get out of here
				if (page.TableCount == 0) { return true; }
				startDrawnTable = page.DrawnTables[0];
				AppendDrawnTable(table, startDrawnTable, ref startRowOffset, splitRows);
				// Only the first table of each following page is appended. If that page holds more
				// than one table, the run stops there, because the piece just appended cannot
				// continue onto the next page.
				if (page.DrawnTables.Count > 1) { return true; }
			}
		}

		[Description("Get all found tables.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetTables(out DataTable[] tables, TableFill tableFill)
		{
			EnsureOpen();
			// Converts every drawn table on every page.
			return GetTables(out tables, tableFill, 1, mPages.Length);
		}

		[Description("Get all found tables.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetTables(out DataTable[] tables, TableFill tableFill, int startPage)
		{
			EnsureOpen();
			// Converts every drawn table from startPage through the last page.
			return GetTables(out tables, tableFill, startPage, mPages.Length);
		}

		[Description("Get all found tables.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool GetTables(out DataTable[] tables, TableFill tableFill, int startPage, int endPage)
		{
			EnsureOpen();
			List<DataTable> tableList = new List<DataTable>();
			tables = new DataTable[0];
			if (startPage < 1) { throw new ArgumentException("Start page must be at least 1.", "startPage"); }
			if (endPage > mPages.Length) { throw new ArgumentException("End page cannot be greater than the number of pages in the PDF.", "endPage"); }
			if (startPage > endPage) { throw new ArgumentException("Start page cannot be greater than end page.", "startPage"); }
			for (int pageIndex = startPage - 1; pageIndex < endPage; pageIndex++)
			{
				PdfPage page = mPages[pageIndex];
				foreach (DrawnTable t in page.DrawnTables)
				{
					// Each drawn table becomes its own DataTable, using the conversion that has no
					// row offset or row splitting. Tables that continue across pages are not
					// joined here.
					tableList.Add(DrawnTableToDataTable(t, tableFill));
				}
			}

			// Tables are listed in page order and then in each page's table order; an empty array
			// comes with false.
			tables = tableList.ToArray();
			return tableList.Count > 0;
		}

		[Description("Get all found tables.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool CombineTables(DataTable inTable1, DataTable inTable2, out DataTable outTable)
		{
			// The output has as many columns as the wider input. Columns are named Col1 through
			// ColN, all of type String, and are matched by position, not by the input column
			// names.
			int columnCount = Math.Max(inTable1.Columns.Count, inTable2.Columns.Count);
			int rowCount = inTable1.Rows.Count + inTable2.Rows.Count;

			outTable = new DataTable();
			for (int i = 0; i < columnCount; i++) { outTable.Columns.Add(new DataColumn("Col" + (i + 1), typeof(String))); }
			// Blank rows are created for both inputs up front, and the cells are then filled by
			// index.
			for (int i = 0; i < rowCount; i++) { outTable.Rows.Add(outTable.NewRow()); }

			for (int j = 0; j < inTable1.Rows.Count; j++)
			{
				for (int k = 0; k < inTable1.Columns.Count; k++)
				{
					// The first table's rows come first. Cells beyond its own column count keep
					// the new row's default value, which is DBNull for these columns.
					outTable.Rows[j]["Col" + (k + 1)] = inTable1.Rows[j][k];
				}
			}

			// Example: table 1 has 3 rows and 2 columns, and table 2 has 1 row and 4 columns. The
			// output has 4 rows and 4 columns. Row index 3 comes from table 2, and Col3 and Col4
			// of rows 0 to 2 stay unset.
			int rowOffset = inTable1.Rows.Count;
			for (int j = 0; j < inTable2.Rows.Count; j++)
			{
				for (int k = 0; k < inTable2.Columns.Count; k++)
				{
					outTable.Rows[j + rowOffset]["Col" + (k + 1)] = inTable2.Rows[j][k];
				}
			}

			// Always returns true. A null input table makes the column-count read at the top throw
			// a NullReferenceException, and no open document is needed.
			return true;

		}

		[Description("Get the first found annotation.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool GetAnnotation(out PdfAnnotation annotation)
		{
			EnsureOpen();
			// Looks for the first annotation, from page 1 through the last page.
			return GetAnnotation(1, mPages.Length, out annotation);
		}

		[Description("Get the first found annotation.")]
		[MemberVisibility(MemberVisibilityLevel.Restricted)]
		public bool GetAnnotation(int startPage, out PdfAnnotation annotation)
		{
			EnsureOpen();
			// Looks for the first annotation from startPage through the last page.
			return GetAnnotation(startPage, mPages.Length, out annotation);
		}
	}
}
