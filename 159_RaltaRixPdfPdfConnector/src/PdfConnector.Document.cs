// The members of PdfConnector that the connector and its field, landmark and control classes call: opening the
// file, parsing the pages' text and form fields, finding fields for reading and filling,
// the Syncfusion round trip, redaction, and the table conversion.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using RaltaRix.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

using PdfSharp.Pdf;
using PdfSharp.Pdf.AcroForms;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using Syncfusion.Pdf.Parsing;

namespace RaltaRix.Pdf.PdfConnector
{
    public partial class PdfConnector
    {
        #region Events
        private void OnFileOpened()
        {
            FileOpened?.Invoke(this, EventArgs.Empty);
        }

        private void OnOutputSaved()
        {
            OutputSaved?.Invoke(this, EventArgs.Empty);
        }

        private void OnFileNameChanged(ExpandableFilePath oldFileName, ExpandableFilePath newFileName)
        {
            if (oldFileName != newFileName)
                FileNameChanged?.Invoke(this, EventArgs.Empty);
        }

        [MemberVisibility(MemberVisibilityLevel.Never)]
        public void SetInitializationComplete(bool complete)
        {
            mInitializationComplete = complete;
        }
        #endregion

        #region Opening
        /// <summary>Throws when the PDF cannot be opened.</summary>
        private void EnsureOpen()
        {
            if (!IsOpen)
                throw new InvalidOperationException("The PDF file '" + (string)mFileName + "' is not open: it is missing or could not be read.");
        }

        /// <summary>
        /// The file that holds the document: the input file, or, while it is open, the output it was saved to (so a
        /// reload after saving reads what was saved). False when there is none or it does not exist (a stream given
        /// instead needs none).
        /// </summary>
        private bool GetValidFilename(out string fileName)
        {
            fileName = (string)FileName;
            if (mIsOpen && !string.IsNullOrWhiteSpace((string)mOutputName) && File.Exists((string)mOutputName))
                fileName = (string)mOutputName;
            if (mInputStream != null)
                return true;
            if (string.IsNullOrWhiteSpace(fileName))
                return false;
            if (!File.Exists(fileName))
            {
                Diagnostic.TraceError(TraceCategory.PDF, this, "PDF file " + fileName + " does not exist.");
                return false;
            }
            return true;
        }

        private MemoryStream GetPdfStream(string fileName)
        {
            if (mInputStream != null)
            {
                var copy = new MemoryStream();
                if (mInputStream.CanSeek)
                    mInputStream.Position = 0;
                mInputStream.CopyTo(copy);
                copy.Position = 0;
                return copy;
            }
            return new MemoryStream(File.ReadAllBytes(fileName));
        }

        /// <summary>The PDF opened for changes (a copy of the bytes, so the stream stays usable).</summary>
        private PdfSharp.Pdf.PdfDocument OpenSharpDoc(MemoryStream stream)
        {
            return PdfReader.Open(new MemoryStream(stream.ToArray()), PdfDocumentOpenMode.Modify);
        }

        private PdfSharp.Pdf.PdfDocument OpenSharpDocForImport()
        {
            if (!GetValidFilename(out string fileName))
                throw new FileNotFoundException("The PDF file cannot be found.", fileName);
            return PdfReader.Open(GetPdfStream(fileName), PdfDocumentOpenMode.Import);
        }

        private PdfSharp.Pdf.PdfDocument OpenSharpDocForImport(string fileName)
        {
            return PdfReader.Open(fileName, PdfDocumentOpenMode.Import);
        }

        private PdfAcroForm GetAcroForm() => mSharpDoc?.AcroForm;

        /// <summary>A document type is detected when each of its text identifiers is found and each of its form fields stands in the PDF.</summary>
        private void DetermineDetectedDocumentTypes()
        {
            mDetectingDocumentTypes = true;
            try
            {
                var detected = new List<DocumentType>();
                foreach (DocumentType documentType in DocumentTypeList)
                {
                    var textIds = documentType.AllTextIdentifiers ?? new List<TextIdentifier>();
                    var fieldIds = documentType.AllFormFieldIdentifiers ?? new List<FormFieldIdentifier>();
                    if (textIds.Count == 0 && fieldIds.Count == 0)
                        continue;
                    if (textIds.Any(id => id.GetPdfItem(this) == null))
                        continue;
                    if (fieldIds.Any(id => !mPages.Any(p => p.PdfFormFields.Any(f => f.IsSameAcroField(id)))))
                        continue;
                    detected.Add(documentType);
                }
                DetectedDocumentTypes = detected.ToArray();
                foreach (DocumentType documentType in DetectedDocumentTypes)
                    documentType.OnOpened();
            }
            finally
            {
                mDetectingDocumentTypes = false;
            }
        }
        #endregion

        #region Parsing
        /// <summary>Parses every page: text into lines, segments and words, the form fields and the annotations.</summary>
        private PdfPage[] LoadPdf()
        {
            var pages = new PdfPage[mSharpDoc.PageCount];
            var widgets = GetWidgets();
            var allText = new StringBuilder();
            bool hasFields = false;

            for (int i = 0; i < pages.Length; i++)
            {
                var sharpPage = mSharpDoc.Pages[i];
                double width = sharpPage.Width.Point;
                double height = sharpPage.Height.Point;
                var page = new PdfPage(this, i + 1, width, height);
                pages[i] = page;

                var parts = ReadTextParts(sharpPage);
                foreach (var widget in widgets.Where(w => w.Page == sharpPage))
                {
                    parts.Add(new TextWithPos(widget.Name, widget.Value, new Position(widget.Rect.X1, widget.Rect.Y1, widget.Rect.X2, widget.Rect.Y2), true));
                    page.PdfFormFields.Add(widget.Field);
                    hasFields = true;
                }
                FixupRotation(height, parts, sharpPage.Rotate);
                parts = TrimRedundant(height, parts);
                SetBaseLines(parts);
                parts.Sort(CompareParts);
                parts = TrimSpaces(parts);

                ParsePage(pages, i + 1, parts, out PdfLine[] lines, out PdfSegment[] segments, out PdfWord[] words, out string pageText);
                page.PdfLines = lines;
                page.PdfSegments = segments;
                page.PdfWords = words;
                page.Text = pageText;
                page.Annotations = LoadAnnotations(i + 1, out List<FormField> links);
                page.PdfFormFields.AddRange(links);

                if (allText.Length > 0)
                    allText.Append(Environment.NewLine);
                allText.Append(pageText);
            }

            HasFormFields = hasFields;
            mText = allText.ToString();
            return pages;
        }

        /// <summary>Each part takes as its base line the first part whose bottom lies within the line threshold of its own.</summary>
        private void SetBaseLines(List<TextWithPos> parts)
        {
            var baseLines = new List<TextWithPos>();
            foreach (var part in parts)
            {
                part.BaseLine = baseLines.FirstOrDefault(b => Math.Abs(b.Pos.Bottom - part.Pos.Bottom) <= LineThreshold) ?? part;
                if (part.BaseLine == part)
                    baseLines.Add(part);
            }
        }

        /// <summary>The strings the page's content shows, placed by the text and transformation matrices.</summary>
        private static List<TextWithPos> ReadTextParts(PdfSharp.Pdf.PdfPage page)
        {
            var parts = new List<TextWithPos>();
            var stack = new Stack<double[]>();
            double[] ctm = { 1, 0, 0, 1, 0, 0 };
            double[] tm = { 1, 0, 0, 1, 0, 0 };
            double[] lm = { 1, 0, 0, 1, 0, 0 };
            double size = 12, leading = 0;

            double[] Multiply(double[] a, double[] b) => new[]
            {
                a[0] * b[0] + a[1] * b[2], a[0] * b[1] + a[1] * b[3],
                a[2] * b[0] + a[3] * b[2], a[2] * b[1] + a[3] * b[3],
                a[4] * b[0] + a[5] * b[2] + b[4], a[4] * b[1] + a[5] * b[3] + b[5]
            };
            void MoveLine(double tx, double ty)
            {
                lm = Multiply(new double[] { 1, 0, 0, 1, tx, ty }, lm);
                tm = (double[])lm.Clone();
            }
            void Show(string text)
            {
                if (string.IsNullOrEmpty(text))
                    return;
                var m = Multiply(tm, ctm);
                double scale = Math.Sqrt(m[2] * m[2] + m[3] * m[3]);
                double fontSize = size * (scale == 0 ? 1 : scale);
                double advance = text.Length * size * 0.5;
                double x = m[4], y = m[5];
                double width = advance * Math.Sqrt(m[0] * m[0] + m[1] * m[1]);
                parts.Add(new TextWithPos(string.Empty, text, new Position(x, y, x + width, y + fontSize), false));
                tm = Multiply(new double[] { 1, 0, 0, 1, advance, 0 }, tm);
            }
            void Walk(CObject obj)
            {
                if (obj is CSequence sequence)
                {
                    foreach (var item in sequence)
                        Walk(item);
                    return;
                }
                if (!(obj is COperator op))
                    return;
                var args = op.Operands;
                double Num(int i) => i < args.Count ? (args[i] is CReal r ? r.Value : args[i] is CInteger n ? n.Value : 0) : 0;
                switch (op.OpCode.Name)
                {
                    case "q": stack.Push(ctm); break;
                    case "Q": if (stack.Count > 0) ctm = stack.Pop(); break;
                    case "cm": ctm = Multiply(new[] { Num(0), Num(1), Num(2), Num(3), Num(4), Num(5) }, ctm); break;
                    case "BT": tm = new double[] { 1, 0, 0, 1, 0, 0 }; lm = (double[])tm.Clone(); break;
                    case "Tf": size = Num(1); break;
                    case "TL": leading = Num(0); break;
                    case "Td": MoveLine(Num(0), Num(1)); break;
                    case "TD": leading = -Num(1); MoveLine(Num(0), Num(1)); break;
                    case "Tm": lm = new[] { Num(0), Num(1), Num(2), Num(3), Num(4), Num(5) }; tm = (double[])lm.Clone(); break;
                    case "T*": MoveLine(0, -leading); break;
                    case "Tj":
                        if (args.Count > 0 && args[0] is CString s) Show(s.Value);
                        break;
                    case "'":
                    case "\"":
                        MoveLine(0, -leading);
                        if (args.Count > 0 && args[args.Count - 1] is CString s2) Show(s2.Value);
                        break;
                    case "TJ":
                        if (args.Count > 0 && args[0] is CArray array)
                        {
                            foreach (var element in array)
                            {
                                if (element is CString piece)
                                    Show(piece.Value);
                                else if (element is CReal || element is CInteger)
                                {
                                    double kern = element is CReal real ? real.Value : ((CInteger)element).Value;
                                    tm = Multiply(new double[] { 1, 0, 0, 1, -kern / 1000 * size, 0 }, tm);
                                }
                            }
                        }
                        break;
                }
            }

            Walk(ContentReader.ReadContent(page));
            return parts;
        }

        private class Widget
        {
            public PdfSharp.Pdf.PdfPage Page;
            public PdfRectangle Rect;
            public string Name;
            public string Value;
            public FormField Field;
        }

        /// <summary>The widgets of the form's terminal fields, each with the page it stands on and a field object of its kind.</summary>
        private List<Widget> GetWidgets()
        {
            var widgets = new List<Widget>();
            var form = GetAcroForm();
            if (form == null)
                return widgets;
            void Visit(PdfAcroField field, List<int> path)
            {
                if (field.HasKids && !(field is PdfRadioButtonField) && field.Fields.Count > 0 && field.Fields[0].Elements.ContainsKey("/T"))
                {
                    for (int k = 0; k < field.Fields.Count; k++)
                        Visit(field.Fields[k], new List<int>(path) { k });
                    return;
                }
                var dict = field.HasKids ? field.Fields[0] as PdfDictionary : field;
                var sharpPage = PageOf(dict);
                if (sharpPage == null)
                    return;
                int pageNumber = mSharpDoc.Pages.Cast<PdfSharp.Pdf.PdfPage>().ToList().IndexOf(sharpPage) + 1;
                var rect = dict.Elements.GetRectangle("/Rect");
                float left = (float)rect.X1, right = (float)rect.X2, top = (float)rect.Y2, bottom = (float)rect.Y1;
                string name = field.Name;
                FormField formField;
                switch (field)
                {
                    case PdfTextField _: formField = new TextField(name, pageNumber, left, right, top, bottom); break;
                    case PdfCheckBoxField _: formField = new CheckBoxField(name, pageNumber, left, right, top, bottom); break;
                    case PdfComboBoxField _: formField = new ComboBoxField(name, pageNumber, left, right, top, bottom); break;
                    case PdfListBoxField _: formField = new ListBoxField(name, pageNumber, left, right, top, bottom); break;
                    case PdfRadioButtonField _: formField = new RadioButtonGroupField(name, pageNumber, left, right, top, bottom); break;
                    case PdfSignatureField _: formField = new SignatureField(name, pageNumber, left, right, top, bottom); break;
                    default: formField = new FormField(name, pageNumber, left, right, top, bottom); break;
                }
                formField.NestedPath = path.Count > 0 ? path.ToArray() : null;
                widgets.Add(new Widget { Page = sharpPage, Rect = rect, Name = name, Value = field is PdfTextField text ? text.Text ?? string.Empty : string.Empty, Field = formField });
            }
            for (int i = 0; i < form.Fields.Count; i++)
                Visit(form.Fields[i], new List<int>());
            return widgets;
        }

        /// <summary>The page of a widget: its /P entry, else the page whose annotations hold it.</summary>
        private PdfSharp.Pdf.PdfPage PageOf(PdfDictionary widget)
        {
            if (widget.Elements.GetReference("/P") is PdfReference pageRef)
            {
                foreach (PdfSharp.Pdf.PdfPage page in mSharpDoc.Pages)
                    if (page.Reference == pageRef)
                        return page;
            }
            foreach (PdfSharp.Pdf.PdfPage page in mSharpDoc.Pages)
            {
                var annots = page.Elements.GetArray("/Annots");
                if (annots == null)
                    continue;
                foreach (var item in annots.Elements)
                    if (item is PdfReference reference && reference.Value == widget)
                        return page;
            }
            return mSharpDoc.PageCount == 1 ? mSharpDoc.Pages[0] : null;
        }

        /// <summary>The text of the words lying in the area of a page (page index from zero); a bottom of zero reaches the bottom of the page.</summary>
        internal string GetTextInArea(int pageIndex, double left, double right, double top, double bottom)
        {
            EnsureOpen();
            var result = new StringBuilder();
            PdfWord last = null;
            foreach (PdfWord word in mPages[pageIndex].PdfWords)
            {
                double middleX = (word.Left + word.Right) / 2, middleY = (word.Top + word.Bottom) / 2;
                if (middleX < left || middleX > right || middleY > top || middleY < bottom)
                    continue;
                if (last != null)
                    result.Append(Math.Abs(last.Bottom - word.Bottom) > LineThreshold ? Environment.NewLine : " ");
                result.Append(word.Text);
                last = word;
            }
            return result.ToString();
        }
        #endregion

        #region Searching
        internal int FindString(string text, string searchFor, int startIndex = 0)
        {
            if (text == null || string.IsNullOrEmpty(searchFor) || startIndex >= text.Length)
                return -1;
            return text.IndexOf(searchFor, startIndex, StringComparison.Ordinal);
        }

        /// <summary>True when the item comes after the other in reading order: a later page, a lower line, or further right on the same line.</summary>
        private bool IsAfter(IPdfItem item, IPdfItem searchAfter)
        {
            if (item.PageNumber != searchAfter.PageNumber)
                return item.PageNumber > searchAfter.PageNumber;
            if (Math.Abs(item.Bottom - searchAfter.Bottom) <= LineThreshold)
                return item.Left >= searchAfter.Right;
            return item.Bottom < searchAfter.Bottom;
        }

        /// <summary>The number of edits within which a text still counts as the closest match: a quarter of its length, at least one.</summary>
        private static int GetMaxLevensteinDistance(int length) => Math.Max(1, length / 4);

        /// <summary>The fewest single-character insertions, deletions or substitutions that turn one text into the other.</summary>
        private static int LevensteinDistance(string source, string target)
        {
            source = source ?? string.Empty;
            target = target ?? string.Empty;
            var previous = Enumerable.Range(0, target.Length + 1).ToArray();
            for (int i = 1; i <= source.Length; i++)
            {
                var current = new int[target.Length + 1];
                current[0] = i;
                for (int j = 1; j <= target.Length; j++)
                {
                    int cost = source[i - 1] == target[j - 1] ? 0 : 1;
                    current[j] = Math.Min(Math.Min(current[j - 1] + 1, previous[j] + 1), previous[j - 1] + cost);
                }
                previous = current;
            }
            return previous[target.Length];
        }

        private static bool MatchString(string text, string searchFor, MatchingStrategy matchingStrategy)
        {
            text = text ?? string.Empty;
            switch (matchingStrategy)
            {
                case MatchingStrategy.Exact: return text == searchFor;
                case MatchingStrategy.RegEx: return Regex.IsMatch(text, searchFor);
                case MatchingStrategy.StartsWith: return text.StartsWith(searchFor, StringComparison.Ordinal);
                case MatchingStrategy.EndsWith: return text.EndsWith(searchFor, StringComparison.Ordinal);
                case MatchingStrategy.NotContains: return text.IndexOf(searchFor, StringComparison.Ordinal) < 0;
                case MatchingStrategy.Closest: return LevensteinDistance(text, searchFor) <= GetMaxLevensteinDistance(searchFor.Length);
                default: return text.IndexOf(searchFor, StringComparison.Ordinal) >= 0;
            }
        }
        #endregion

        #region Landmark values
        // A value is read from the words around a landmark's prompt. Whitespace limits are gaps in page units
        // (zero: no limit): the start gap between the prompt and the value, the end gap between two words of the
        // value, and the gap between two lines of a value of several lines.

        private static bool WithinGap(double gap, int limit) => limit <= 0 || gap <= limit;

        /// <summary>The words of the prompt's page, line by line from the top.</summary>
        private List<List<PdfWord>> GetWordLines(IPdfItem prompt)
        {
            var lines = new List<List<PdfWord>>();
            foreach (PdfWord word in mPages[prompt.PageNumber - 1].PdfWords)
            {
                var line = lines.FirstOrDefault(l => Math.Abs(l[0].Bottom - word.Bottom) <= LineThreshold);
                if (line == null)
                    lines.Add(line = new List<PdfWord>());
                line.Add(word);
            }
            foreach (var line in lines)
                line.Sort((a, b) => a.Left.CompareTo(b.Left));
            lines.Sort((a, b) => b[0].Bottom.CompareTo(a[0].Bottom));
            return lines;
        }

        /// <summary>The words of a line from the first one, kept while the gap between two stays within the end limit.</summary>
        private static string JoinWords(IEnumerable<PdfWord> words, int whitespaceEnd)
        {
            var result = new StringBuilder();
            PdfWord last = null;
            foreach (var word in words)
            {
                if (last != null)
                {
                    if (!WithinGap(word.Left - last.Right, whitespaceEnd))
                        break;
                    result.Append(' ');
                }
                result.Append(word.Text);
                last = word;
            }
            return result.Length == 0 ? null : result.ToString();
        }

        private bool OnPromptLine(List<PdfWord> line, IPdfItem prompt) => Math.Abs(line[0].Bottom - prompt.Bottom) <= LineThreshold;

        internal string CompileValueRight(IPdfItem prompt, int whitespaceStart, int whitespaceEnd)
        {
            var line = GetWordLines(prompt).FirstOrDefault(l => OnPromptLine(l, prompt));
            var words = line?.Where(w => w.Left >= prompt.Right).ToList();
            if (words == null || words.Count == 0 || !WithinGap(words[0].Left - prompt.Right, whitespaceStart))
                return null;
            return JoinWords(words, whitespaceEnd);
        }

        internal string CompileValueLeft(IPdfItem prompt, int whitespaceStart, int whitespaceEnd)
        {
            var line = GetWordLines(prompt).FirstOrDefault(l => OnPromptLine(l, prompt));
            var words = line?.Where(w => w.Right <= prompt.Left).Reverse().ToList();
            if (words == null || words.Count == 0 || !WithinGap(prompt.Left - words[0].Right, whitespaceStart))
                return null;
            var taken = new List<PdfWord> { words[0] };
            for (int i = 1; i < words.Count && WithinGap(taken[taken.Count - 1].Left - words[i].Right, whitespaceEnd); i++)
                taken.Add(words[i]);
            taken.Reverse();
            return JoinWords(taken, 0);
        }

        internal string CompileMultiLineValueRight(IPdfItem prompt, int whitespaceStart, int whitespaceEnd, int whitespaceBetweenLines)
        {
            return CompileMultiLineValue(prompt, CompileValueRight(prompt, whitespaceStart, whitespaceEnd), w => w.Left >= prompt.Right, whitespaceEnd, whitespaceBetweenLines);
        }

        internal string CompileMultiLineValueLeft(IPdfItem prompt, int whitespaceStart, int whitespaceEnd, int whitespaceBetweenLines)
        {
            return CompileMultiLineValue(prompt, CompileValueLeft(prompt, whitespaceStart, whitespaceEnd), w => w.Right <= prompt.Left, whitespaceEnd, whitespaceBetweenLines);
        }

        /// <summary>The first line of the value, then the lines under the prompt's line in the same columns while the gap between lines stays within its limit.</summary>
        private string CompileMultiLineValue(IPdfItem prompt, string firstLine, Func<PdfWord, bool> inColumns, int whitespaceEnd, int whitespaceBetweenLines)
        {
            if (firstLine == null)
                return null;
            var result = new StringBuilder(firstLine);
            double lastBottom = prompt.Bottom;
            foreach (var line in GetWordLines(prompt).Where(l => l[0].Bottom < prompt.Bottom - LineThreshold))
            {
                var words = line.Where(inColumns).ToList();
                if (words.Count == 0 || !WithinGap(lastBottom - words[0].Top, whitespaceBetweenLines))
                    break;
                result.Append(Environment.NewLine).Append(JoinWords(words, whitespaceEnd));
                lastBottom = words[0].Bottom;
            }
            return result.ToString();
        }

        internal string CompileValueBelow(IPdfItem prompt, int whitespaceStart, int whitespaceEnd, int whitespaceBetweenLines, SearchOrientation orientation)
        {
            var lines = GetWordLines(prompt).Where(l => l[0].Top <= prompt.Bottom + LineThreshold);
            return CompileVerticalValue(prompt, lines, p => p.Bottom, l => l.Top, whitespaceStart, whitespaceEnd, whitespaceBetweenLines, orientation);
        }

        internal string CompileValueAbove(IPdfItem prompt, int whitespaceStart, int whitespaceEnd, int whitespaceBetweenLines, SearchOrientation orientation)
        {
            var lines = GetWordLines(prompt).Where(l => l[0].Bottom >= prompt.Top - LineThreshold).Reverse();
            return CompileVerticalValue(prompt, lines, p => -p.Top, l => -l.Bottom, whitespaceStart, whitespaceEnd, whitespaceBetweenLines, orientation);
        }

        /// <summary>
        /// The lines next to the prompt, in the order given, reading the words that overlap the prompt's columns: the
        /// first within the start gap, the others (several lines only) within the gap between lines.
        /// </summary>
        private string CompileVerticalValue(IPdfItem prompt, IEnumerable<List<PdfWord>> lines, Func<IPdfItem, double> edge, Func<PdfWord, double> nearEdge,
            int whitespaceStart, int whitespaceEnd, int whitespaceBetweenLines, SearchOrientation orientation)
        {
            var result = new StringBuilder();
            double lastEdge = edge(prompt);
            foreach (var line in lines)
            {
                var words = line.Where(w => w.Right >= prompt.Left && w.Left <= prompt.Right).ToList();
                if (words.Count == 0)
                {
                    if (result.Length == 0)
                        continue;
                    break;
                }
                double gap = Math.Abs(lastEdge - nearEdge(words[0]));
                if (!WithinGap(gap, result.Length == 0 ? whitespaceStart : whitespaceBetweenLines))
                    break;
                if (result.Length > 0)
                    result.Append(Environment.NewLine);
                result.Append(JoinWords(words, whitespaceEnd));
                lastEdge = edge(words[0]);
                if (orientation == SearchOrientation.SingleLine)
                    break;
            }
            return result.Length == 0 ? null : result.ToString();
        }
        #endregion

        #region Form fields
        /// <summary>Fills the field that the name names with the text.</summary>
        internal void SetFieldValue(string fieldName, string value)
        {
            EnsureOpen();
            var acroField = GetAcroField(new FormField { FieldName = fieldName }, true);
            acroField.Value = new PdfString(value);
            AssureNeedAppearances();
            MarkDirty();
        }

        internal void MarkDirty()
        {
            mIsDirty = true;
        }

        /// <summary>Asks the viewer to draw the fields' appearances from their values.</summary>
        internal void AssureNeedAppearances()
        {
            var form = GetAcroForm();
            if (form == null)
                return;
            form.Elements.SetBoolean("/NeedAppearances", true);
        }

        /// <summary>The form field of the PDF that the field names (by name, then along its nested path), or null.</summary>
        internal PdfAcroField GetAcroField(FormField field, bool throwIfNotFound)
        {
            PdfAcroField found = null;
            var form = GetAcroForm();
            if (form != null && !string.IsNullOrEmpty(field.FieldName))
            {
                found = FindAcroField(form.Fields, field.FieldName);
                if (found != null && field.NestedPath != null && found.HasKids)
                {
                    int last = field.NestedPath[field.NestedPath.Length - 1];
                    found = last < found.Fields.Count ? found.Fields[last] : null;
                }
            }
            if (found == null && throwIfNotFound)
                throw new ApplicationException("Unable to find form field with name '" + field.FieldName + "' in PDF form");
            return found;
        }

        private static PdfAcroField FindAcroField(PdfAcroField.PdfAcroFieldCollection fields, string name)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                var field = fields[i];
                if (field.Name == name || field.Name == name)
                    return field;
                if (field.HasKids && FindAcroField(field.Fields, name) is PdfAcroField kid)
                    return kid;
            }
            return null;
        }

        internal PdfTextField GetTextField(FormField field, bool throwIfNotFound) => GetAcroField<PdfTextField>(field, throwIfNotFound);

        internal PdfCheckBoxField GetCheckBoxField(FormField field, bool throwIfNotFound) => GetAcroField<PdfCheckBoxField>(field, throwIfNotFound);

        internal PdfListBoxField GetListBoxField(FormField field, bool throwIfNotFound) => GetAcroField<PdfListBoxField>(field, throwIfNotFound);

        internal PdfSignatureField GetSignatureField(FormField field, bool throwIfNotFound) => GetAcroField<PdfSignatureField>(field, throwIfNotFound);

        private T GetAcroField<T>(FormField field, bool throwIfNotFound) where T : PdfAcroField
        {
            var found = GetAcroField(field, throwIfNotFound) as T;
            if (found == null && throwIfNotFound)
                throw new ApplicationException("Form field '" + field.FieldName + "' is not a " + typeof(T).Name.Substring(3) + ".");
            return found;
        }

        /// <summary>The field of the Syncfusion copy (see <see cref="SyncFusionStart"/>) that the field names, or null.</summary>
        internal PdfLoadedTextBoxField GetLoadedTextField(FormField field, bool throwIfNotFound) => GetLoadedField<PdfLoadedTextBoxField>(field, throwIfNotFound);

        internal PdfLoadedComboBoxField GetLoadedComboBoxField(FormField field, bool throwIfNotFound) => GetLoadedField<PdfLoadedComboBoxField>(field, throwIfNotFound);

        private T GetLoadedField<T>(FormField field, bool throwIfNotFound) where T : PdfLoadedField
        {
            var found = mSfDoc?.Form?.Fields.FirstOrDefault(f => f.Name == field.FieldName) as T;
            if (found == null && throwIfNotFound)
                throw new ApplicationException("Unable to find form field with name '" + field.FieldName + "' in PDF form");
            return found;
        }

        /// <summary>Drops the combo box's drawn appearance, so the viewer draws its new value.</summary>
        internal void RemoveComboBoxAppearance(ComboBoxField field)
        {
            var acroField = GetAcroField(field, false);
            if (acroField == null)
                return;
            acroField.Elements.Remove("/AP");
            for (int i = 0; acroField.HasKids && i < acroField.Fields.Count; i++)
                acroField.Fields[i].Elements.Remove("/AP");
        }

        /// <summary>The link annotation at this place of the page's annotations (from one), or null.</summary>
        internal PdfAnnotation GetLinkField(int pageNumber, int index)
        {
            EnsureOpen();
            if (pageNumber < 1 || pageNumber > mPages.Length)
                return null;
            var annots = mSharpDoc.Pages[pageNumber - 1].Elements.GetArray("/Annots");
            if (annots == null || index < 1 || index > annots.Elements.Count)
                return null;
            var item = annots.Elements[index - 1];
            var dict = item is PdfReference reference ? reference.Value as PdfDictionary : item as PdfDictionary;
            return mPages[pageNumber - 1].Annotations.FirstOrDefault(a => a.AnnotationType == AnnotationType.Link && a.BaseAnnotation == dict);
        }

        /// <summary>Turns one field into page content: it keeps its look, but can no longer be filled.</summary>
        internal bool FlattenField(FormField field)
        {
            EnsureOpen();
            ValidateCanModify(field);
            var acroField = GetAcroField(field, false);
            var fields = GetAcroForm()?.Elements.GetArray("/Fields");
            if (acroField == null || fields == null)
                return false;
            acroField.ReadOnly = true;
            var widgets = acroField.HasKids ? Enumerable.Range(0, acroField.Fields.Count).Select(i => (PdfDictionary)acroField.Fields[i]) : new PdfDictionary[] { acroField };
            foreach (var widget in widgets)
                widget.Elements.SetInteger("/F", 4 | 64 | 128);
            for (int i = 0; i < fields.Elements.Count; i++)
            {
                if (fields.Elements[i] is PdfReference reference && reference.Value == acroField)
                {
                    fields.Elements.RemoveAt(i);
                    break;
                }
            }
            MarkDirty();
            mPages = LoadPdf();
            return true;
        }
        #endregion

        #region Syncfusion round trip
        /// <summary>Opens a Syncfusion copy of the current document, for changes made through it.</summary>
        internal void SyncFusionStart()
        {
            EnsureOpen();
            SyncFusionReset();
            mSfStream = new MemoryStream();
            mSharpDoc.Save(mSfStream, false);
            mSfDoc = new PdfLoadedDocument(mSfStream.ToArray());
        }

        /// <summary>Takes the changes made on the Syncfusion copy into the document.</summary>
        internal void SyncFusionEnd()
        {
            if (mSfDoc == null)
                return;
            var changed = new MemoryStream();
            mSfDoc.Save(changed);
            SyncFusionReset();
            changed.Position = 0;
            Reload(changed, true, false);
        }

        /// <summary>Drops the Syncfusion copy and its changes.</summary>
        internal void SyncFusionReset()
        {
            mSfDoc?.Close(true);
            mSfDoc = null;
            mSfStream?.Dispose();
            mSfStream = null;
        }

        /// <summary>Covers an area of a page (page number from one, page units) with a filled rectangle, on the Syncfusion copy.</summary>
        internal void RedactOne(int pageNumber, float left, float top, float right, float bottom, Color color)
        {
            var page = mSfDoc.Pages[pageNumber - 1];
            var brush = new Syncfusion.Pdf.Graphics.PdfSolidBrush(new Syncfusion.Pdf.Graphics.PdfColor(color.R, color.G, color.B));
            page.Graphics.DrawRectangle(brush, new RectangleF(left, page.Size.Height - top, right - left, top - bottom));
        }
        #endregion

        #region Tables
        internal DataTable DrawnTableToDataTable(DrawnTable drawnTable, TableFill tableFill)
        {
            int startRowOffset = 0;
            return DrawnTableToDataTable(drawnTable, tableFill, ref startRowOffset, false);
        }

        /// <summary>The table's cells as rows and columns (Col1, Col2, ...), from the row offset on.</summary>
        internal DataTable DrawnTableToDataTable(DrawnTable drawnTable, TableFill tableFill, ref int startRowOffset, bool splitRows)
        {
            var table = new DataTable();
            for (int i = 0; i < drawnTable.ColumnCount; i++)
                table.Columns.Add(new DataColumn("Col" + (i + 1), typeof(string)));
            AppendDrawnTable(table, drawnTable, ref startRowOffset, splitRows, tableFill);
            return table;
        }

        private void AppendDrawnTable(DataTable table, DrawnTable drawnTable, ref int startRowOffset, bool splitRows)
        {
            AppendDrawnTable(table, drawnTable, ref startRowOffset, splitRows, TableFill.Filled);
        }

        /// <summary>
        /// Adds the table's rows: Filled repeats a spanning cell's value in each place it spans, Sparse puts it in its
        /// first place only, Compact drops the empty rows; split rows put each line of a cell in a row of its own.
        /// </summary>
        private void AppendDrawnTable(DataTable table, DrawnTable drawnTable, ref int startRowOffset, bool splitRows, TableFill tableFill)
        {
            var grid = new string[drawnTable.RowCount, drawnTable.ColumnCount];
            foreach (DrawnCell cell in drawnTable.Cells)
            {
                int rowSpan = tableFill == TableFill.Sparse ? 1 : Math.Max(1, cell.RowSpan);
                int columnSpan = tableFill == TableFill.Sparse ? 1 : Math.Max(1, cell.ColumnSpan);
                for (int r = cell.InitialRow; r < cell.InitialRow + rowSpan && r < drawnTable.RowCount; r++)
                    for (int c = cell.InitialColumn; c < cell.InitialColumn + columnSpan && c < drawnTable.ColumnCount; c++)
                        grid[r, c] = cell.Value ?? string.Empty;
            }
            while (table.Columns.Count < drawnTable.ColumnCount)
                table.Columns.Add(new DataColumn("Col" + (table.Columns.Count + 1), typeof(string)));

            for (int r = startRowOffset; r < drawnTable.RowCount; r++)
            {
                var cells = Enumerable.Range(0, drawnTable.ColumnCount).Select(c => grid[r, c] ?? string.Empty).ToArray();
                if (tableFill == TableFill.Compact && cells.All(string.IsNullOrWhiteSpace))
                    continue;
                var lines = cells.Select(c => splitRows ? c.Split('\n') : new[] { c }).ToArray();
                int count = lines.Max(l => l.Length);
                for (int i = 0; i < count; i++)
                {
                    var row = table.NewRow();
                    for (int c = 0; c < cells.Length; c++)
                        row[c] = i < lines[c].Length ? lines[c][i].Trim() : string.Empty;
                    table.Rows.Add(row);
                }
            }
            startRowOffset = 0;
        }
        #endregion
    }
}
