// Stands in for PdfiumViewer.dll (a Windows Forms PDF viewer over the native PDFium engine, in the variant the
// product ships). The document is read with PDFsharp: page count and sizes, form fields, and the text that the
// pages' content streams show (with positions from the text operators), which search uses. The renderer is a
// plain stand-in: it lays the pages out and draws each page's frame and its text, the highlights, annotations
// and selection, zooms and scrolls; it does not rasterise the page graphics.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;

namespace PdfiumViewer
{
    /// <summary>
    /// Loads the native PDFium engine from the application folder in the shipped variant. Here the document is read
    /// by PDFsharp, a managed library, so there is no engine to load: the call only notes the folder, once.
    /// </summary>
    public static class NativeMethods
    {
        public static string InitializedPath { get; private set; }

        public static void EnsureInitialized(string applicationPath)
        {
            if (InitializedPath == null)
                InitializedPath = applicationPath ?? string.Empty;
        }
    }

    public enum PdfViewerZoomMode { FitHeight, FitWidth, FitBest }

    public enum PdfPrintMode { AdjustForMargin, CutMargin, ShrinkToMargin }

    /// <summary>A piece of text found on a page, in page units with the origin at the bottom left.</summary>
    public class PdfMatch
    {
        public PdfMatch(PointF topLeft, PointF bottomRight, string text, int page)
        {
            TopLeft = topLeft;
            BottomRight = bottomRight;
            Text = text;
            Page = page;
        }

        public PointF TopLeft { get; }
        public PointF BottomRight { get; }
        public string Text { get; }
        public int Page { get; }
    }

    public class PdfMatches
    {
        public PdfMatches(int startPage, int endPage, IList<PdfMatch> items)
        {
            StartPage = startPage;
            EndPage = endPage;
            Items = items;
        }

        public int StartPage { get; }
        public int EndPage { get; }
        public IList<PdfMatch> Items { get; }
    }

    public class TextSelectedEventArgs : EventArgs
    {
        public TextSelectedEventArgs(string prevText, string selectedText, int pageNumber, double left, double top, double right, double bottom)
        {
            PrevText = prevText;
            SelectedText = selectedText;
            PageNumber = pageNumber;
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public string PrevText { get; }
        public string SelectedText { get; }
        public int PageNumber { get; }
        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }
    }

    /// <summary>A loaded PDF.</summary>
    public class PdfDocument : IDisposable
    {
        private readonly List<List<TextRun>> mPageText = new List<List<TextRun>>();

        internal struct TextRun
        {
            public string Text;
            public float X;
            public float Y;
            public float Size;
        }

        private PdfDocument(PdfSharp.Pdf.PdfDocument document)
        {
            foreach (var page in document.Pages)
            {
                PageSizes.Add(new SizeF((float)page.Width.Point, (float)page.Height.Point));
                mPageText.Add(ReadText(page));
            }
            HasFormFields = document.AcroForm != null && document.AcroForm.Fields.Count > 0;
        }

        public static PdfDocument Load(Stream stream)
        {
            using (var doc = PdfReader.Open(stream, PdfDocumentOpenMode.Import))
            {
                return new PdfDocument(doc);
            }
        }

        public static PdfDocument Load(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return Load(stream);
            }
        }

        public int PageCount => PageSizes.Count;

        public IList<SizeF> PageSizes { get; } = new List<SizeF>();

        public bool HasFormFields { get; set; }

        /// <summary>The text the page shows, one line per text run.</summary>
        public string GetPdfText(int page) => string.Join(Environment.NewLine, mPageText[page].Select(r => r.Text));

        internal IEnumerable<TextRun> GetRuns(int page) => mPageText[page];

        /// <summary>Every occurrence of the text in the pages' text runs.</summary>
        public PdfMatches Search(string text, bool matchCase, bool wholeWord)
        {
            var items = new List<PdfMatch>();
            var comparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int page = 0; page < mPageText.Count; page++)
            {
                foreach (var run in mPageText[page])
                {
                    for (int i = run.Text.IndexOf(text, comparison); i >= 0; i = run.Text.IndexOf(text, i + 1, comparison))
                    {
                        if (wholeWord && !IsWholeWord(run.Text, i, text.Length)) continue;
                        float charWidth = run.Size * 0.5f;
                        var left = run.X + i * charWidth;
                        items.Add(new PdfMatch(new PointF(left, run.Y + run.Size), new PointF(left + text.Length * charWidth, run.Y), run.Text.Substring(i, text.Length), page));
                    }
                }
            }
            return new PdfMatches(0, mPageText.Count - 1, items);
        }

        private static bool IsWholeWord(string s, int start, int length)
        {
            bool before = start == 0 || !char.IsLetterOrDigit(s[start - 1]);
            bool after = start + length >= s.Length || !char.IsLetterOrDigit(s[start + length]);
            return before && after;
        }

        /// <summary>A print document that prints each page's text at its place.</summary>
        public PrintDocument CreatePrintDocument(PdfPrintMode printMode)
        {
            var doc = new PrintDocument();
            int page = 0;
            doc.BeginPrint += (s, e) => page = doc.PrinterSettings.PrintRange == PrintRange.SomePages ? doc.PrinterSettings.FromPage - 1 : 0;
            doc.PrintPage += (s, e) =>
            {
                var size = PageSizes[page];
                var area = printMode == PdfPrintMode.CutMargin ? e.PageBounds : e.MarginBounds;
                float scale = Math.Min(area.Width / (size.Width / 72f * 100f), area.Height / (size.Height / 72f * 100f));
                PdfRenderer.DrawPageText(e.Graphics, this, page, new RectangleF(area.X, area.Y, size.Width / 72f * 100f * scale, size.Height / 72f * 100f * scale));
                page++;
                int last = doc.PrinterSettings.PrintRange == PrintRange.SomePages ? doc.PrinterSettings.ToPage - 1 : PageCount - 1;
                e.HasMorePages = page <= last && page < PageCount;
            };
            return doc;
        }

        private static List<TextRun> ReadText(PdfSharp.Pdf.PdfPage page)
        {
            var runs = new List<TextRun>();
            float x = 0, y = 0, lineX = 0, lineY = 0, size = 12, leading = 0;
            void Walk(CObject obj)
            {
                if (obj is CSequence seq)
                {
                    foreach (var o in seq) Walk(o);
                    return;
                }
                if (!(obj is COperator op)) return;
                var args = op.Operands;
                float Num(int i) => args[i] is CReal r ? (float)r.Value : args[i] is CInteger n ? n.Value : 0;
                switch (op.OpCode.Name)
                {
                    case "BT": x = lineX = 0; y = lineY = 0; break;
                    case "Tf": size = Num(1); break;
                    case "TL": leading = Num(0); break;
                    case "Td": lineX += Num(0); lineY += Num(1); x = lineX; y = lineY; break;
                    case "TD": leading = -Num(1); lineX += Num(0); lineY += Num(1); x = lineX; y = lineY; break;
                    case "Tm": lineX = x = Num(4); lineY = y = Num(5); break;
                    case "T*": lineY -= leading; x = lineX; y = lineY; break;
                    case "Tj":
                    case "'":
                    case "\"":
                        if (op.OpCode.Name != "Tj") { lineY -= leading; x = lineX; y = lineY; }
                        if (args.Count > 0 && args[args.Count - 1] is CString s) AddRun(s.Value);
                        break;
                    case "TJ":
                        if (args.Count > 0 && args[0] is CArray array)
                        {
                            AddRun(string.Concat(array.OfType<CString>().Select(c => c.Value)));
                        }
                        break;
                }
            }
            void AddRun(string text)
            {
                if (string.IsNullOrEmpty(text)) return;
                runs.Add(new TextRun { Text = text, X = x, Y = y, Size = size });
                x += text.Length * size * 0.5f;
            }
            Walk(ContentReader.ReadContent(page));
            return runs;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Shows the pages of a document one under the other, with highlights, annotations and a selection.</summary>
    public class PdfRenderer : Control
    {
        private const int PageGap = 8;
        private PdfDocument mDocument;
        private double mZoom = 1;
        private Point mOffset;
        private int mRotation;
        private readonly List<Mark> mHighlights = new List<Mark>();
        private readonly List<Mark> mHighlightAnnotations = new List<Mark>();
        private readonly List<Mark> mTextAnnotations = new List<Mark>();
        private Mark mSelection;

        private class Mark
        {
            public int Page;
            public RectangleF Rect;
            public Color Color;
            public Color Border;
            public string Text;
        }

        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        public PdfRenderer()
        {
            DoubleBuffered = true;
        }

        public event EventHandler<TextSelectedEventArgs> TextSelected;
        public event EventHandler<TextSelectedEventArgs> SelectionChanged;
        public event EventHandler DisplayRectangleChanged;
        public event EventHandler ZoomChanged;

        public PdfDocument Document
        {
            get => mDocument;
            set
            {
                mDocument = value;
                mOffset = Point.Empty;
                ClearSelectionRect();
                Invalidate();
            }
        }

        /// <summary>The first zero-based page that the view shows.</summary>
        public int Page
        {
            get
            {
                if (mDocument == null) return 0;
                for (int i = 0; i < mDocument.PageCount; i++)
                {
                    if (PageRect(i).Bottom > 0) return i;
                }
                return mDocument.PageCount - 1;
            }
            set => PositionToPage(value);
        }

        public double Zoom
        {
            get => mZoom;
            set
            {
                if (value <= 0 || value == mZoom) return;
                mZoom = value;
                ZoomChanged?.Invoke(this, EventArgs.Empty);
                Invalidate();
            }
        }

        public bool SelectMode { get; set; }
        public Color SelectedColor { get; set; } = Color.FromArgb(80, Color.SteelBlue);
        public Color SelectingColor { get; set; } = Color.FromArgb(40, Color.SteelBlue);
        public bool UseOptomizedRendering { get; set; }
        public bool HasFormFields { get; set; }
        public Func<int, double> HeightInversionCallback { get; set; }

        public string SelectedText => mSelection?.Text;
        public int SelectedTextPageNumber => mSelection?.Page ?? -1;
        public double SelectedTextLeft => mSelection?.Rect.Left ?? 0;
        public double SelectedTextTop => mSelection?.Rect.Top ?? 0;
        public double SelectedTextRight => mSelection?.Rect.Right ?? 0;
        public double SelectedTextBottom => mSelection?.Rect.Bottom ?? 0;

        public void ZoomIn() => Zoom = mZoom * 1.2;
        public void ZoomOut() => Zoom = mZoom / 1.2;

        public void RotateLeft()
        {
            mRotation = (mRotation + 270) % 360;
            Invalidate();
        }

        public void RotateRight()
        {
            mRotation = (mRotation + 90) % 360;
            Invalidate();
        }

        public void ClearHighlights() { mHighlights.Clear(); Invalidate(); }
        public void ClearHighlightAnnotations() { mHighlightAnnotations.Clear(); Invalidate(); }
        public void ClearTextAnnotations() { mTextAnnotations.Clear(); Invalidate(); }
        public void ClearSelectionRect() { mSelection = null; Invalidate(); }

        public void SetHighlight(int page, PointF topLeft, PointF bottomRight, Color color) => SetHighlight(page, topLeft, bottomRight, color, Color.Transparent, false);

        public void SetHighlight(int page, PointF topLeft, PointF bottomRight, Color color, Color border, bool scrollTo)
        {
            mHighlights.Add(new Mark { Page = page, Rect = RectangleF.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y), Color = color, Border = border });
            if (scrollTo) PositionToPage(page, (int)topLeft.Y, (int)topLeft.X);
            Invalidate();
        }

        public void SetHighlightAnnotation(int page, PointF topLeft, PointF bottomRight, Color color, string text)
        {
            mHighlightAnnotations.Add(new Mark { Page = page, Rect = RectangleF.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y), Color = color, Text = text });
            Invalidate();
        }

        public void SetTextAnnotation(int page, PointF topLeft, PointF bottomRight, string text)
        {
            mTextAnnotations.Add(new Mark { Page = page, Rect = RectangleF.FromLTRB(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y), Color = Color.LightYellow, Text = text });
            Invalidate();
        }

        /// <summary>Selects the text of a search match and shows it.</summary>
        public void SelectText(PdfMatch match)
        {
            var prev = SelectedText;
            var pageHeight = mDocument?.PageSizes[match.Page].Height ?? 0;
            mSelection = new Mark
            {
                Page = match.Page,
                Rect = RectangleF.FromLTRB(match.TopLeft.X, pageHeight - match.TopLeft.Y, match.BottomRight.X, pageHeight - match.BottomRight.Y),
                Text = match.Text,
            };
            PositionToPage(match.Page, (int)mSelection.Rect.Top, (int)mSelection.Rect.Left);
            var args = new TextSelectedEventArgs(prev, match.Text, match.Page, mSelection.Rect.Left, mSelection.Rect.Top, mSelection.Rect.Right, mSelection.Rect.Bottom);
            SelectionChanged?.Invoke(this, args);
            TextSelected?.Invoke(this, args);
            Invalidate();
        }

        public void CopySelectionToClipboard()
        {
            if (!string.IsNullOrEmpty(SelectedText)) Clipboard.SetText(SelectedText);
        }

        public void PositionToPage(int page) => PositionToPage(page, 0, 0);

        /// <summary>Scrolls so that the point (page units from the page's top left) is at the view's top left.</summary>
        public void PositionToPage(int page, int top, int left)
        {
            if (mDocument == null || page < 0 || page >= mDocument.PageCount) return;
            var pageTop = 0.0;
            for (int i = 0; i < page; i++) pageTop += mDocument.PageSizes[i].Height * mZoom + PageGap;
            SetDisplayRectLocation(new Point(-(int)(left * mZoom), -(int)(pageTop + top * mZoom)), true);
        }

        public void SetDisplayRectLocation(Point location, bool preserveZoom)
        {
            mOffset = location;
            DisplayRectangleChanged?.Invoke(this, EventArgs.Empty);
            Invalidate();
        }

        public bool IsAreaVisible(int page, double left, double top, double right, double bottom)
        {
            var r = PageRect(page);
            var area = RectangleF.FromLTRB((float)(r.X + left * mZoom), (float)(r.Y + top * mZoom), (float)(r.X + right * mZoom), (float)(r.Y + bottom * mZoom));
            return ClientRectangle.Contains(Rectangle.Round(area));
        }

        /// <summary>Scrolls to the first area when not all of them are visible; true when they all were.</summary>
        public bool PositionToAreasIfNotVisible(int page, RECT[] areas)
        {
            if (areas.All(a => IsAreaVisible(page, a.Left, a.Top, a.Right, a.Bottom))) return true;
            var first = areas.FirstOrDefault();
            PositionToPage(page, first.Top, first.Left);
            return false;
        }

        private RectangleF PageRect(int page)
        {
            double top = mOffset.Y;
            for (int i = 0; i < page; i++) top += mDocument.PageSizes[i].Height * mZoom + PageGap;
            var size = mDocument.PageSizes[page];
            return new RectangleF(mOffset.X, (float)top, (float)(size.Width * mZoom), (float)(size.Height * mZoom));
        }

        internal static void DrawPageText(Graphics g, PdfDocument document, int page, RectangleF bounds)
        {
            var size = document.PageSizes[page];
            float sx = bounds.Width / size.Width, sy = bounds.Height / size.Height;
            foreach (var run in document.GetRuns(page))
            {
                using (var font = new Font(FontFamily.GenericSansSerif, Math.Max(1f, run.Size * sy * 0.75f), GraphicsUnit.Pixel))
                {
                    g.DrawString(run.Text, font, Brushes.Black, bounds.X + run.X * sx, bounds.Y + (size.Height - run.Y - run.Size) * sy);
                }
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if ((ModifierKeys & Keys.Control) != 0)
            {
                if (e.Delta > 0) ZoomIn(); else ZoomOut();
            }
            else
            {
                SetDisplayRectLocation(new Point(mOffset.X, Math.Min(0, mOffset.Y + e.Delta)), true);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.Clear(Color.Gray);
            if (mDocument == null) return;
            for (int i = 0; i < mDocument.PageCount; i++)
            {
                var r = PageRect(i);
                if (r.Bottom < 0 || r.Top > Height) continue;
                e.Graphics.FillRectangle(Brushes.White, r);
                e.Graphics.DrawRectangle(Pens.Black, r.X, r.Y, r.Width, r.Height);
                DrawPageText(e.Graphics, mDocument, i, r);
                foreach (var m in mHighlights.Concat(mHighlightAnnotations).Concat(mTextAnnotations).Where(m => m.Page == i))
                {
                    var mr = new RectangleF(r.X + m.Rect.X * (float)mZoom, r.Y + m.Rect.Y * (float)mZoom, m.Rect.Width * (float)mZoom, m.Rect.Height * (float)mZoom);
                    using (var brush = new SolidBrush(m.Color)) e.Graphics.FillRectangle(brush, mr);
                    if (m.Border.A > 0) using (var pen = new Pen(m.Border)) e.Graphics.DrawRectangle(pen, mr.X, mr.Y, mr.Width, mr.Height);
                    if (!string.IsNullOrEmpty(m.Text)) e.Graphics.DrawString(m.Text, Font, Brushes.Black, mr.Location);
                }
                if (mSelection != null && mSelection.Page == i)
                {
                    var sr = mSelection.Rect;
                    using (var brush = new SolidBrush(SelectedColor))
                        e.Graphics.FillRectangle(brush, r.X + sr.X * (float)mZoom, r.Y + sr.Y * (float)mZoom, sr.Width * (float)mZoom, sr.Height * (float)mZoom);
                }
            }
        }
    }

    /// <summary>A viewer: the renderer with an optional toolbar and bookmarks pane.</summary>
    public class PdfViewer : UserControl
    {
        private PdfDocument mDocument;

        public PdfViewer()
        {
            Renderer = new PdfRenderer { Dock = DockStyle.Fill };
            Controls.Add(Renderer);
        }

        public PdfRenderer Renderer { get; }

        public PdfDocument Document
        {
            get => mDocument;
            set
            {
                mDocument = value;
                Renderer.Document = value;
                ApplyZoomMode();
            }
        }

        public bool ShowBookmarks { get; set; }
        public bool ShowToolbar { get; set; } = true;

        /// <summary>Whether the toolbar shows its extended buttons (zoom, rotate, print) besides the standard ones.</summary>
        public bool ShowExtendedToolbar { get; private set; }

        public void ToggleExtendedToolbar(bool show)
        {
            ShowExtendedToolbar = show;
            if (show) ShowToolbar = true;
        }

        private PdfViewerZoomMode mZoomMode = PdfViewerZoomMode.FitHeight;

        public PdfViewerZoomMode ZoomMode
        {
            get => mZoomMode;
            set { mZoomMode = value; ApplyZoomMode(); }
        }

        private void ApplyZoomMode()
        {
            if (mDocument == null || mDocument.PageCount == 0 || Renderer.Width == 0 || Renderer.Height == 0) return;
            var size = mDocument.PageSizes[0];
            double fitWidth = Renderer.Width / size.Width, fitHeight = Renderer.Height / size.Height;
            Renderer.Zoom = mZoomMode == PdfViewerZoomMode.FitWidth ? fitWidth : mZoomMode == PdfViewerZoomMode.FitHeight ? fitHeight : Math.Min(fitWidth, fitHeight);
        }

        /// <summary>Shows no document.</summary>
        public void Reset()
        {
            Document = null;
        }
    }
}
