using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using FREngine;

namespace RaltaRix.OCR
{
	// The work functions AbbyyHelper's work thread calls and its first piece does not hold: text search in an image,
	// text of a region, processed documents, optical marks and restricted dictionaries.
	public static partial class AbbyyHelper
	{
		private const string ALPHA_LETTERS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
		private const string NUM_LETTERS = "0123456789";
		private const string SYMBOL_LETTERS = "!\"#$%&'()*+,-./:;<=>?@[\\]^_`{|}~ ";

		#region ABBYY text search work functions

		private static bool GetTextRectangleWorker(
			AbbyyEngineLoader engineLoader,
			Image image,
			string textPattern,
			int occurrence,
			AutomateChildParameters.MatchingStrategy matchingStrategy,
			AbbyyEngineParameters engineParameters,
			out Rectangle textBounds)
		{
			textBounds = new Rectangle();
			List<KeyValuePair<IParagraphLine, string>> lines;
			int index;
			FRDocument document = FindTextLine(engineLoader, image, textPattern, occurrence, matchingStrategy, engineParameters, out lines, out index);
			if (document == null)
			{
				return false;
			}
			try
			{
				textBounds = ToRectangle(lines[index].Key);
				return true;
			}
			finally
			{
				document.Close();
			}
		}

		private static bool GetTextRectangleAndAdjacentWorker(
			AbbyyEngineLoader engineLoader,
			Image image,
			string textPattern,
			int occurrence,
			AutomateChildParameters.MatchingStrategy matchingStrategy,
			AutomateChildParameters.SearchPosition searchPosition,
			AbbyyEngineParameters engineParameters,
			out Rectangle foundBounds,
			out Rectangle adjacentBounds,
			out String adjacentValue)
		{
			foundBounds = new Rectangle();
			adjacentBounds = new Rectangle();
			adjacentValue = String.Empty;
			List<KeyValuePair<IParagraphLine, string>> lines;
			int index;
			FRDocument document = FindTextLine(engineLoader, image, textPattern, occurrence, matchingStrategy, engineParameters, out lines, out index);
			if (document == null)
			{
				return false;
			}
			try
			{
				IParagraphLine prompt = lines[index].Key;
				foundBounds = ToRectangle(prompt);
				if (searchPosition == AutomateChildParameters.SearchPosition.FromPoint)
				{
					adjacentBounds = foundBounds;
					adjacentValue = lines[index].Value.Trim();
					return true;
				}
				// the distance limit ends inside the prompt's own line: the value stands on that line, beside the prompt.
				if (CheckIsWithin(prompt, searchPosition, engineParameters.DistanceFromPosition, engineParameters.DistanceLimit))
				{
					int at = lines[index].Value.IndexOf(textPattern.Trim(), StringComparison.OrdinalIgnoreCase);
					string value = at >= 0 ? lines[index].Value.Remove(at, textPattern.Trim().Length).Trim() : String.Empty;
					if (value.Length > 0)
					{
						adjacentBounds = foundBounds;
						adjacentValue = value;
						return true;
					}
				}
				int candidate = -1;
				for (int i = 0; i < lines.Count; i++)
				{
					if (i == index || !CheckPosition(prompt, lines[i].Key, searchPosition, engineParameters.DistanceFromPosition, engineParameters.DistanceLimit))
					{
						continue;
					}
					if (candidate < 0 || CheckIsCloser(lines[candidate].Key, lines[i].Key, searchPosition))
					{
						candidate = i;
					}
				}
				if (candidate < 0)
				{
					return false;
				}
				adjacentBounds = ToRectangle(lines[candidate].Key);
				adjacentValue = lines[candidate].Value.Trim();
				return true;
			}
			finally
			{
				document.Close();
			}
		}

		private static bool GetTextFromRectangleWorker(
			AbbyyEngineLoader engineLoader,
			Image image,
			Rectangle location,
			AbbyyEngineParameters engineParameters,
			out Rectangle resultBounds,
			out string result)
		{
			resultBounds = new Rectangle();
			result = String.Empty;
			Rectangle area = Rectangle.Intersect(location, new Rectangle(Point.Empty, image.Size));
			if (area.Width <= 0 || area.Height <= 0)
			{
				return false;
			}
			FRDocument document;
			using (Bitmap bitmap = new Bitmap(image))
			using (Bitmap areaImage = bitmap.Clone(area, bitmap.PixelFormat))
			{
				document = ProcessImage(engineLoader, areaImage, engineParameters);
			}
			try
			{
				List<string> text = new List<string>();
				foreach (KeyValuePair<IParagraphLine, string> line in GetDocumentLines(document))
				{
					Rectangle lineBounds = ToRectangle(line.Key);
					lineBounds.Offset(area.Location);
					resultBounds = text.Count == 0 ? lineBounds : Rectangle.Union(resultBounds, lineBounds);
					text.Add(line.Value.Trim());
				}
				result = String.Join(Environment.NewLine, text);
				return text.Count > 0;
			}
			finally
			{
				document.Close();
			}
		}

		/// <summary>
		/// OCR the image (with the primary dictionary, then with the secondary one if that differs) and find the line
		/// holding the given occurrence of the text pattern. Returns the open document, or null if the text was not found.
		/// </summary>
		private static FRDocument FindTextLine(
			AbbyyEngineLoader engineLoader,
			Image image,
			string textPattern,
			int occurrence,
			AutomateChildParameters.MatchingStrategy matchingStrategy,
			AbbyyEngineParameters engineParameters,
			out List<KeyValuePair<IParagraphLine, string>> lines,
			out int index)
		{
			foreach (bool usePrimaryDictionary in new[] { true, false })
			{
				if (!usePrimaryDictionary && engineParameters.SecondaryDictionaryType == engineParameters.PrimaryDictionaryType)
				{
					break;
				}
				FRDocument document = ProcessImage(engineLoader, image, engineParameters, usePrimaryDictionary);
				lines = GetDocumentLines(document);
				index = FindLine(lines, textPattern, occurrence, matchingStrategy);
				if (index >= 0)
				{
					return document;
				}
				document.Close();
			}
			lines = null;
			index = -1;
			return null;
		}

		/// <summary>
		/// The index of the line holding the occurrence (0-based, -1 the last) of the pattern: an exact match is the
		/// whole line within the tolerated Levenstein distance, case-insensitive; else the line contains the pattern.
		/// </summary>
		private static int FindLine(List<KeyValuePair<IParagraphLine, string>> lines, string textPattern, int occurrence, AutomateChildParameters.MatchingStrategy matchingStrategy)
		{
			string pattern = textPattern.Trim().ToLowerInvariant();
			List<int> matches = new List<int>();
			for (int i = 0; i < lines.Count; i++)
			{
				string text = lines[i].Value.Trim().ToLowerInvariant();
				bool isMatch = matchingStrategy == AutomateChildParameters.MatchingStrategy.Exact
					? LevensteinDistance(text, pattern) <= GetMaxLevensteinDistance(pattern.Length)
					: text.Contains(pattern);
				if (isMatch)
				{
					matches.Add(i);
				}
			}
			if (occurrence == -1)
			{
				return matches.Count > 0 ? matches[matches.Count - 1] : -1;
			}
			return occurrence >= 0 && occurrence < matches.Count ? matches[occurrence] : -1;
		}

		/// <summary>
		/// Every recognized line of the document's text blocks, with its text.
		/// </summary>
		private static List<KeyValuePair<IParagraphLine, string>> GetDocumentLines(FRDocument document)
		{
			List<KeyValuePair<IParagraphLine, string>> lines = new List<KeyValuePair<IParagraphLine, string>>();
			for (int page = 0; page < document.Pages.Count; page++)
			{
				LayoutBlocks blocks = document.Pages[page].Layout.Blocks;
				for (int block = 0; block < blocks.Count; block++)
				{
					if (blocks[block].Type != BlockTypeEnum.BT_Text)
					{
						continue;
					}
					IParagraphs paragraphs = blocks[block].GetAsTextBlock().Text.Paragraphs;
					for (int paragraph = 0; paragraph < paragraphs.Count; paragraph++)
					{
						string text = paragraphs[paragraph].Text;
						IParagraphLines paragraphLines = paragraphs[paragraph].Lines;
						for (int line = 0; line < paragraphLines.Count; line++)
						{
							IParagraphLine paragraphLine = paragraphLines[line];
							lines.Add(new KeyValuePair<IParagraphLine, string>(paragraphLine, text.Substring(paragraphLine.FirstCharIndex, paragraphLine.CharCount)));
						}
					}
				}
			}
			return lines;
		}

		private static Rectangle ToRectangle(IParagraphLine line)
		{
			return Rectangle.FromLTRB(line.Left, line.Top, line.Right, line.Bottom);
		}

		#endregion ABBYY text search work functions

		#region ABBYY document work functions

		/// <summary>
		/// Load the input document (image or PDF) into a new engine document and process it. A PDF's own text is reused
		/// unless its images and text are to be recognized.
		/// </summary>
		private static FRDocument GetProcessedDocument(
			AbbyyEngineLoader engineLoader,
			MemoryStream inputDocument,
			bool isPdfInput,
			bool ocrImagesAndText,
			AbbyyEngineParameters engineParameters)
		{
			FRDocument document = engineLoader.Engine.CreateFRDocument();
			try
			{
				ProcessAbbyyDocument(engineLoader, document, inputDocument, engineParameters, isPdfInput && !ocrImagesAndText);
				return document;
			}
			catch
			{
				document.Close();
				throw;
			}
		}

		/// <summary>
		/// Add a checkmark block for the optical mark on its page, its coordinates scaled from the reference page to the page image.
		/// </summary>
		private static ICheckmarkBlock AddOpticalMarkToDocument(AbbyyEngineLoader engineLoader, FRDocument document, AbbyyOpticalMark opticalMark)
		{
			FRPage page = document.Pages[opticalMark.PageIndex];
			IImage pageImage = page.ImageDocument.ColorImage;
			double xScale = opticalMark.ReferencePageWidth > 0 ? pageImage.Width / opticalMark.ReferencePageWidth : 1;
			double yScale = opticalMark.ReferencePageHeight > 0 ? pageImage.Height / opticalMark.ReferencePageHeight : 1;

			var region = engineLoader.Engine.CreateRegion();
			region.AddRect(
				(int)Math.Round(opticalMark.Left * xScale),
				(int)Math.Round(opticalMark.Top * yScale),
				(int)Math.Round(opticalMark.Right * xScale),
				(int)Math.Round(opticalMark.Bottom * yScale));
			ICheckmarkBlock checkmarkBlock = page.Layout.Blocks.AddNew(BlockTypeEnum.BT_Checkmark, region, page.Layout.Blocks.Count).GetAsCheckmarkBlock();
			checkmarkBlock.CheckmarkType = (CheckmarkTypeEnum)opticalMark.MarkType;
			return checkmarkBlock;
		}

		/// <summary>
		/// A text language whose alphabet holds only the letters the dictionary type allows; null for the system dictionary.
		/// </summary>
		private static TextLanguage GetRestrictedLanguageDictionary(AbbyyEngineLoader engineLoader, AbbyyEngineParameters.DictionaryTypes dictionaryType)
		{
			string letters;
			switch (dictionaryType)
			{
				case AbbyyEngineParameters.DictionaryTypes.AlphaOnly:
					letters = ALPHA_LETTERS;
					break;
				case AbbyyEngineParameters.DictionaryTypes.NumOnly:
					letters = NUM_LETTERS;
					break;
				case AbbyyEngineParameters.DictionaryTypes.AlphaAndSymbolsOnly:
					letters = ALPHA_LETTERS + SYMBOL_LETTERS;
					break;
				case AbbyyEngineParameters.DictionaryTypes.NumAndSymbolsOnly:
					letters = NUM_LETTERS + SYMBOL_LETTERS;
					break;
				default:
					return null;
			}
			TextLanguage textLanguage = engineLoader.Engine.CreateTextLanguage();
			textLanguage.BaseLanguages.AddNew().set_LetterSet(BaseLanguageLetterSetEnum.BLLS_Alphabet, letters);
			return textLanguage;
		}

		#endregion ABBYY document work functions
	}
}
