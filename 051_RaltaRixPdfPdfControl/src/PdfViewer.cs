/*
 * Hosts a PDF document in a Windows Forms user control and wraps the inner PdfiumViewer.PdfViewer
 * with its own reorderable toolbar for paging, zooming, rotating, searching, printing and
 * developer diagnostics. A document arrives in one of two ways: directly through FileName, or
 * through a connector component named by the Connector reference and resolved via the site's
 * IComponentIndexService. When a file is given directly, a private connector is created on demand
 * so its annotations and its line, segment and word data can be shown. Connector FileOpened and
 * OutputSaved events reload the document. Search results are held in mMatches with a cursor
 * mMatchIndex, and the toolbar counters are refreshed after every search call. Page numbers are
 * one-based on the public surface and zero-based inside the renderer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Pdf.PdfConnector;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using Torrovio.RaltaRix;
using PdfiumViewer;

namespace RaltaRix.Pdf.PdfControl;

[IgnoreChildComponent]
public class PdfViewer : UserControl, ICustomControlSelector, IPostDeserialization
{
    /// <summary>
    /// Each value is a packed ARGB integer for Color.FromArgb(int), and every member uses alpha
    /// 0x7F so the diagnostic highlights stay semi-transparent over the page.
    /// </summary>
    private enum RainbowColor
    {
        Red = 0x7FFF0000,
        Orange = 0x7FFF8000,
        Yellow = 0x7FFFFF00,
        Green = 0x7F00FF00,
        Blue = 0x7F0000FF,
        Indigo = 0x7F4B0082,
        Violet = 0x7F9400D3
    }

    /// <summary>
    /// A small colour cursor that steps through RainbowColor, so neighbouring diagnostic highlights
    /// get different colours.
    /// </summary>
    private class RainbowColors
    {
        /// <summary>
        /// Current position in the cycle; each new instance starts at Red.
        /// </summary>
        private RainbowColor mRainbowColor;

        public RainbowColors()
        {
            mRainbowColor = RainbowColor.Red;
        }

        public Color GetColor()
        {
            // Converts the enum's packed ARGB value straight into a Color.
            return Color.FromArgb((int)mRainbowColor);
        }

        public void Next()
        {
            // Advances one step and wraps from Violet back to Red, so the eighth item highlighted
            // gets the same colour as the first.
            switch (mRainbowColor)
            {
                case RainbowColor.Red:
                    mRainbowColor = RainbowColor.Orange;
                    break;
                case RainbowColor.Orange:
                    mRainbowColor = RainbowColor.Yellow;
                    break;
                case RainbowColor.Yellow:
                    mRainbowColor = RainbowColor.Green;
                    break;
                case RainbowColor.Green:
                    mRainbowColor = RainbowColor.Blue;
                    break;
                case RainbowColor.Blue:
                    mRainbowColor = RainbowColor.Indigo;
                    break;
                case RainbowColor.Indigo:
                    mRainbowColor = RainbowColor.Violet;
                    break;
                case RainbowColor.Violet:
                    mRainbowColor = RainbowColor.Red;
                    break;
            }
        }
    }

    /// <summary>
    /// Controls HighlightMatch: All marks every match and selects the current one, Single selects
    /// only the current one.
    /// </summary>
    public enum SearchHighlight
    {
        All = 0x0,
        Single = 0x1
    }

    /// <summary>
    /// Canonical toolbar layout, used when ToolbarSectionOrder is blank and as the designer
    /// default; CleanToolbarText also appends missing sections in its own fixed order.
    /// </summary>
    private const string DEFAULT_TOOLBAR_SELECTION_ORDER = "File|Page|Zoom|Rotate|Search|Dev";

    /// <summary>
    /// File shown when no connector reference is set; it holds the value returned by
    /// SecurityUtils.GetSecureFileName, not the raw input.
    /// </summary>
    private ExpandableFilePath mFileName;
    /// <summary>
    /// Alpha 0x80 over yellow, used for the non-current matches in All mode.
    /// </summary>
    private Color mSearchResultColor = Color.FromArgb(0x80, 0xff, 0xff, 0x00);
    /// <summary>
    /// Matches from the last search; HighlightMatch indexes into it with mMatchIndex, so it must
    /// not be empty when that runs.
    /// </summary>
    private readonly List<PdfMatch> mMatches;
    /// <summary>
    /// Zero-based cursor into mMatches; ClearMatches resets it to 0 and SearchNext/SearchPrev clamp
    /// it to the list bounds.
    /// </summary>
    private int mMatchIndex;
    /// <summary>
    /// Connector currently supplying the file, annotations and page-height data; either resolved
    /// from mConnectorRef, set through ConnectorInstance, or created by EnsureConnector.
    /// </summary>
    private PdfConnector.PdfConnector mConnector;
    /// <summary>
    /// Remembers the connector EnsureConnector built itself, so SetFileName can drop it when a
    /// different file is set.
    /// </summary>
    private PdfConnector.PdfConnector mAutoConnector;
    /// <summary>
    /// Designer-serialized reference to a connector component; IsConnectorNull checks it before any
    /// resolution.
    /// </summary>
    private ReferenceIdentity mConnectorRef;
    private bool mToolbarFileSection = true;
    private bool mToolbarPageSection = true;
    private bool mToolbarZoomSection = true;
    private bool mToolbarRotateSection = true;
    private bool mToolbarSearchSection = true;
    /// <summary>
    /// Defaults to false, unlike the other sections, so the developer drop-down is hidden unless
    /// turned on.
    /// </summary>
    private bool mToolbarDevSection;
    /// <summary>
    /// Pipe-separated section names; it is normalized by CleanToolbarText before each toolbar
    /// rebuild.
    /// </summary>
    private string mToolbarSelectionOrder = DEFAULT_TOOLBAR_SELECTION_ORDER;

    /// <summary>
    /// Raised with a one-based page number when the renderer reports selected text.
    /// </summary>
    public event EventHandler<TextSelectedEventArgs> TextSelected;

    public event EventHandler<TextSelectedEventArgs> SelectionChanged;

    /// <summary>
    /// Copies the delegate to a local first, so a handler removed on another thread between the
    /// null check and the call can't cause a null invocation.
    /// </summary>
    public virtual void OnTextSelected(string prev, string selected, int pageNumber, double left, double top, double right, double bottom)
    {
        EventHandler<TextSelectedEventArgs> handler = TextSelected;
        handler?.Invoke(this, new TextSelectedEventArgs(prev, selected, pageNumber, left, top, right, bottom));
    }

    public virtual void OnSelectionChanged(string prev, string selected, int pageNumber, double left, double top, double right, double bottom)
    {
        EventHandler<TextSelectedEventArgs> handler = SelectionChanged;
        handler?.Invoke(this, new TextSelectedEventArgs(prev, selected, pageNumber, left, top, right, bottom));
    }

    /// <summary>
    /// Wires the renderer's events to this control's handlers so the toolbar fields and public
    /// events follow the view.
    /// </summary>
    public PdfViewer()
    {
        InitializeComponent();
        SearchHighlightMode = SearchHighlight.All;
        mFileName = new ExpandableFilePath(string.Empty);
        mMatches = new List<PdfMatch>();
        // The inner viewer's own toolbar is hidden because tspMain provides the controls.
        viewer.ShowToolbar = false;
        viewer.Renderer.SelectMode = true;
        viewer.Renderer.Resize += Viewer_Resize;
        viewer.Renderer.DisplayRectangleChanged += Viewer_CurrentPageChanged;
        viewer.Renderer.ZoomChanged += Viewer_ZoomChanged;
        viewer.Renderer.TextSelected += Viewer_TextSelected;
        viewer.Renderer.SelectionChanged += Viewer_SelectionChanged;
        // Lets the renderer ask for a per-page height offset taken from the connector's page data.
        viewer.Renderer.HeightInversionCallback = HeightInversionCallback;
        // The document is disposed with the control, because SetFileName and Reload replace it
        // without the owner holding a reference.
        Disposed += (sender, args) =>
                    {
                        viewer.Document?.Dispose();
                    };
    }

    /// <summary>
    /// Read by HighlightMatch on each highlight, so a change takes effect on the next search or
    /// step.
    /// </summary>
    [Description("How found search items should be highlighted.")]
    [MergableProperty(false)]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [DefaultValue(SearchHighlight.All)]
    [Category("PDF")]
    public SearchHighlight SearchHighlightMode { get; set; }

    /// <summary>
    /// When a connector reference is set, the getter reports an empty path and the setter is
    /// ignored, so the connector is the single source of the file.
    /// </summary>
    [Description("PDF file name.")]
    [MergableProperty(false)]
    [Editor("RaltaRix.Design.FileNameEditor, RaltaRix.Design", typeof(System.Drawing.Design.UITypeEditor))]
    [FileNameDialog("PDF Files (*.pdf)|*.pdf")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [Category("PDF")]
    public ExpandableFilePath FileName
    {
        get
        {
            //FileName can not be set when Connector is not null
            return IsConnectorNull() ? mFileName : (ExpandableFilePath)string.Empty;
        }
        set
        {
            //FileName can not be set when Connector is not null
            if (!IsConnectorNull())
                return;
            SetFileName(value);
        }
    }

    [Description("Currently selected text.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(false)]
    public string SelectedText => viewer.Renderer.SelectedText;

    /// <summary>
    /// The renderer counts pages from zero; adding 1 gives the one-based number used everywhere
    /// else on this control.
    /// </summary>
    [Description("Currently selected text's page number.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(false)]
    public int SelectedTextPageNumber => viewer.Renderer.SelectedTextPageNumber + 1;

    [Description("Currently selected text's bounding box left.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(false)]
    public double SelectedTextLeft => viewer.Renderer.SelectedTextLeft;

    [Description("Currently selected text's bounding box right.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(false)]
    public double SelectedTextRight => viewer.Renderer.SelectedTextRight;

    [Description("Currently selected text's bounding box top.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(false)]
    public double SelectedTextTop => viewer.Renderer.SelectedTextTop;

    [Description("Currently selected text's bounding box bottom.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(false)]
    public double SelectedTextBottom => viewer.Renderer.SelectedTextBottom;

    /// <summary>
    /// Stored on the renderer, not in this control, so the value lives with the inner viewer.
    /// </summary>
    [Description("Color while dragging for selection.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [Category("PDF")]
    public Color SelectingColor
    {
        get
        {
            return viewer.Renderer.SelectingColor;
        }
        set
        {
            viewer.Renderer.SelectingColor = value;
        }
    }

    [Description("Color of selected text or rectangle.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [Category("PDF")]
    public Color SelectedColor
    {
        get
        {
            return viewer.Renderer.SelectedColor;
        }
        set
        {
            viewer.Renderer.SelectedColor = value;
        }
    }

    /// <summary>
    /// Applies only to the non-current matches in All mode; the current match is shown as a text
    /// selection instead.
    /// </summary>
    [Description("Color for found text.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [Category("PDF")]
    public Color SearchResultColor
    {
        get
        {
            return mSearchResultColor;
        }
        set
        {
            mSearchResultColor = value;
        }
    }

    /// <summary>
    /// Shows or hides this section's items in place; the order of sections on tspMain is not
    /// changed.
    /// </summary>
    [Description("Show the page section in the toolbar.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [DefaultValue(true)]
    [Category("PDF")]
    public bool ToolbarPageSection
    {
        get
        {
            return mToolbarPageSection;

        }
        set
        {
            // The same visibility rule is applied again by CleanToolbarDisplay when the toolbar is
            // rebuilt, so both places must stay in step.
            mToolbarPageSection = value;
            lblPage.Visible = mToolbarPageSection;
            txtPage.Visible = mToolbarPageSection;
            lblPageOf.Visible = mToolbarPageSection;
            txtOf.Visible = mToolbarPageSection;
            btnPageLeft.Visible = mToolbarPageSection;
            btnPageRight.Visible = mToolbarPageSection;
            tspSep1.Visible = mToolbarPageSection;
        }
    }

    /// <summary>
    /// The zoom label and text box stay hidden whatever the value; only the buttons and separator
    /// follow the flag.
    /// </summary>
    [Description("Show the zoom section in the toolbar.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [DefaultValue(true)]
    [Category("PDF")]
    public bool ToolbarZoomSection
    {
        get
        {
            return mToolbarZoomSection;

        }
        set
        {
            mToolbarZoomSection = value;
            lblZoom.Visible = false;
            txtZoom.Visible = false;
            btnZoomPlus.Visible = mToolbarZoomSection;
            btnZoomMinus.Visible = mToolbarZoomSection;
            btnFitWidth.Visible = mToolbarZoomSection;
            btnBitHeight.Visible = mToolbarZoomSection;
            tspSep2.Visible = mToolbarZoomSection;
        }
    }

    [Description("Show the rotate section in the toolbar.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [DefaultValue(true)]
    [Category("PDF")]
    public bool ToolbarRotateSection
    {
        get
        {
            return mToolbarRotateSection;

        }
        set
        {
            mToolbarRotateSection = value;
            btnRotateLeft.Visible = mToolbarRotateSection;
            btnRotateRight.Visible = mToolbarRotateSection;
            tspSep3.Visible = mToolbarRotateSection;
        }
    }

    [Description("Show the search section in the toolbar.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [DefaultValue(true)]
    [Category("PDF")]
    public bool ToolbarSearchSection
    {
        get
        {
            return mToolbarSearchSection;

        }
        set
        {
            mToolbarSearchSection = value;
            lblSearch.Visible = mToolbarSearchSection;
            txtSearch.Visible = mToolbarSearchSection;
            btnSearch.Visible = mToolbarSearchSection;
            txtSearchOn.Visible = mToolbarSearchSection;
            lblSearchOf.Visible = mToolbarSearchSection;
            txtSearchOf.Visible = mToolbarSearchSection;
            btnSearchPrev.Visible = mToolbarSearchSection;
            btnSearchNext.Visible = mToolbarSearchSection;
            tspSep4.Visible = mToolbarSearchSection;
        }
    }

    /// <summary>
    /// Controls the drop-down that holds the highlight, show and threshold diagnostics.
    /// </summary>
    [Description("Show the Dev section in the toolbar.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [DefaultValue(false)]
    [Category("PDF")]
    public bool ToolbarDevSection
    {
        get
        {
            return mToolbarDevSection;

        }
        set
        {
            mToolbarDevSection = value;
            ddDev.Visible = mToolbarDevSection;
            tspSep5.Visible = mToolbarDevSection;
        }
    }

    /// <summary>
    /// Covers the print button and its separator.
    /// </summary>
    [Description("Show the File section in the toolbar.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [DefaultValue(true)]
    [Category("PDF")]
    public bool ToolbarFileSection
    {
        get
        {
            return mToolbarFileSection;

        }
        set
        {
            mToolbarFileSection = value;
            btnPrint.Visible = mToolbarFileSection;
            tspSep6.Visible = mToolbarFileSection;
        }
    }

    /// <summary>
    /// The value is normalized on set, so it may read back differently, for example "zoom|page"
    /// becomes "Zoom|Page|Rotate|Search|Dev|File".
    /// </summary>
    [Description("Order the toolbar sections.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [DefaultValue(DEFAULT_TOOLBAR_SELECTION_ORDER)]
    [Editor(typeof(ToolbarLayoutEditor), typeof(System.Drawing.Design.UITypeEditor))]
    [Category("PDF")]
    public string ToolbarSectionOrder
    {
        get
        {
            // Reading the property also rebuilds the toolbar, so a getter call is not free of side
            // effects.
            EnsureToolbar();
            return mToolbarSelectionOrder;

        }
        set
        {
            // Stored first, then normalized and applied by EnsureToolbar, which writes the cleaned
            // string back into the field.
            mToolbarSelectionOrder = value;
            EnsureToolbar();
        }
    }

    /// <summary>
    /// Setting the reference resolves it at once; during deserialization it may not resolve yet,
    /// and OnDeserializationComplete tries again.
    /// </summary>
    [Description("The associated connector component.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [Editor("RaltaRix.Controls.Design.CustomControlSelectionEditor, RaltaRix.Controls.Design", typeof(System.Drawing.Design.UITypeEditor))]
    [Category("PDF")]
    public ReferenceIdentity Connector
    {
        get
        {
            return mConnectorRef;
        }
        set
        {
            mConnectorRef = value;
            UpdateConnectorReference();
        }
    }

    /// <summary>
    /// Setting this bypasses the reference and goes straight to UpdateConnector, which rehooks
    /// events and loads the connector's file.
    /// </summary>
    [Description("An instatiated Connector component object.")]
    [MemberVisibility(MemberVisibilityLevel.Friend)]
    [Browsable(false)]
    public PdfConnector.PdfConnector ConnectorInstance
    {
        get
        {
            return mConnector;
        }
        set
        {
            UpdateConnector(value);
        }
    }

    /// <summary>
    /// Passed straight through to the inner viewer.
    /// </summary>
    [Description("Show the bookmark section.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(true)]
    [Category("PDF")]
    public bool ShowBookmarks
    {
        get
        {
            return viewer.ShowBookmarks;
        }
        set
        {
            viewer.ShowBookmarks = value;
        }
    }

    [Description("Scale method should not be used.")]
    [MemberVisibility(MemberVisibilityLevel.Solution)]
    [Browsable(false)]
    public void Scale(SizeF factor)
    {

    }

    /// <summary>
    /// Reloads the current file in place and keeps the scroll position, used when the same path has
    /// new content on disk.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void Reload()
    {
        // A blank result means there is nothing to reload, so it returns silently.
        var fileName = SecurityUtils.GetSecureFileName(mFileName, true);
        if (string.IsNullOrWhiteSpace(fileName))
            return;
        // Save the original location
        var point = new Point(viewer.Renderer.DisplayRectangle.X, viewer.Renderer.DisplayRectangle.Y);
        // Read the actual file into a buffer and load from the buffer to avoid locking issues
        var data = File.ReadAllBytes(fileName);
        // Loading from memory leaves the file on disk free to be rewritten by the connector.
        var ms = new MemoryStream(data);
        // Load the document
        NativeMethods.EnsureInitialized(EnvironmentProperties.ApplicationPath);
        // The native library is initialized with the application path before each load.
        viewer.Document = PdfDocument.Load(ms);

        // Restore the location
        viewer.Renderer.SetDisplayRectLocation(point, true);

        // Add the connector highlight and text annotations
        SetupAnnotations();
    }

    /// <summary>
    /// Resets the inner viewer; mFileName and the connector are not touched here.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void Close()
    {
        viewer.Reset();
    }

    /// <summary>
    /// Runs a text search over the whole document, keeps the hits in mMatches, and shows the first
    /// one; returns false when there is no document or no hits.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool Search(string searchFor)
    {
        if (viewer.Document == null)
            return false;
        try
        {
            // Earlier results are dropped first, so a failed search leaves the counters at "0 of
            // 0" rather than showing stale hits.
            ClearMatches();
            // The two flags are passed as false and forwarded to the document's own search.
            var matches = viewer.Document.Search(searchFor, false, false);
            foreach (var match in matches.Items)
            {
                var pageNum = match.Page;
                // Hits whose top edge lies below the page height are skipped and never counted.
                if (match.TopLeft.Y > viewer.Document.PageSizes[pageNum].Height)
                    continue;
                mMatches.Add(match);
            }
            if (mMatches.Count == 0)
                return false;
            // mMatchIndex is 0 after ClearMatches, so the first kept hit is highlighted and
            // scrolled into view.
            HighlightMatch();
            return true;
        }
        finally
        {
            // Runs on every exit, including the early false returns, so the search counters always
            // reflect mMatches.
            UpdateSearchValues();
        }
    }

    /// <summary>
    /// Treats a connector line as a single search hit, so it can be highlighted and stepped to like
    /// a text match.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool Search(PdfLine line)
    {
        if (viewer.Document == null)
            return false;
        try
        {
            ClearMatches();
            // The connector's one-based page number becomes the zero-based page the match type
            // stores.
            mMatches.Add(new PdfMatch(new PointF((float)line.Left, (float)line.Top),
                                                         new PointF((float)line.Right, (float)line.Bottom),
                                                         line.Text, line.PageNumber - 1));
            HighlightMatch();
            return true;
        }
        catch (Exception ex)
        {

            // Any failure while building or showing the hit is traced and published, and the call
            // reports false instead of throwing.
            Diagnostic.TraceInfo(TraceCategory.PDF, this, "Exception searching for line.");
            Diagnostic.PublishException(ex);
            return false;
        }
        finally
        {
            UpdateSearchValues();
        }
    }

    /// <summary>
    /// Same single-hit flow as the line overload, for a connector segment.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool Search(PdfSegment segment)
    {
        if (viewer.Document == null)
            return false;
        try
        {
            ClearMatches();
            mMatches.Add(new PdfMatch(new PointF((float)segment.Left, (float)segment.Top),
                                          new PointF((float)segment.Right, (float)segment.Bottom),
                                          segment.Text, segment.PageNumber - 1));
            HighlightMatch();
            return true;
        }
        catch (Exception ex)
        {
            Diagnostic.TraceInfo(TraceCategory.PDF, this, "Exception searching for segment.");
            Diagnostic.PublishException(ex);
            return false;
        }
        finally
        {
            UpdateSearchValues();
        }
    }

    /// <summary>
    /// Same single-hit flow as the line overload, for a connector word.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool Search(PdfWord word)
    {
        if (viewer.Document == null)
            return false;
        try
        {
            ClearMatches();
            mMatches.Add(new PdfMatch(new PointF((float)word.Left, (float)word.Top),
                                          new PointF((float)word.Right, (float)word.Bottom),
                                          word.Text, word.PageNumber - 1));
            HighlightMatch();
            return true;
        }
        catch (Exception ex)
        {
            Diagnostic.TraceInfo(TraceCategory.PDF, this, "Exception searching for word.");
            Diagnostic.PublishException(ex);
            return false;
        }
        finally
        {
            UpdateSearchValues();
        }
    }

    /// <summary>
    /// Same single-hit flow as the line overload, for a connector phrase.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool Search(PdfPhrase phrase)
    {
        if (viewer.Document == null)
            return false;
        try
        {
            ClearMatches();
            mMatches.Add(new PdfMatch(new PointF((float)phrase.Left, (float)phrase.Top),
                                          new PointF((float)phrase.Right, (float)phrase.Bottom),
                                          phrase.Text, phrase.PageNumber - 1));
            HighlightMatch();
            return true;
        }
        catch (Exception ex)
        {
            Diagnostic.TraceInfo(TraceCategory.PDF, this, "Exception searching for phrase.");
            Diagnostic.PublishException(ex);
            return false;
        }
        finally
        {
            UpdateSearchValues();
        }
    }

    /// <summary>
    /// Moves to the following hit; there is no wrap-around at the end of the list.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool SearchNext()
    {
        if (viewer.Document == null)
            return false;
        try
        {
            if (mMatches.Count == 0)
                return false;
            // With 3 hits and the cursor at 2, the increment gives 3, which is reset to 2 and
            // reported as false without re-highlighting.
            mMatchIndex++;
            if (mMatchIndex >= mMatches.Count)
            {
                mMatchIndex = mMatches.Count - 1;
                return false;
            }
            HighlightMatch();
            return true;
        }
        finally
        {
            UpdateSearchValues();
        }

    }

    /// <summary>
    /// Moves to the preceding hit; at the first hit the cursor stays at 0 and false is returned.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public bool SearchPrev()
    {
        if (viewer.Document == null)
            return false;
        try
        {
            if (mMatches.Count == 0)
                return false;
            mMatchIndex--;
            if (mMatchIndex < 0)
            {
                mMatchIndex = 0;
                return false;
            }
            HighlightMatch();
            return true;
        }
        finally
        {
            UpdateSearchValues();
        }
    }

    /// <summary>
    /// Takes a one-based page number and clamps it to the document, then positions the renderer on
    /// the zero-based page.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void GotoPage(int pageNumber)
    {
        if (viewer.Document == null)
            return;
        // With 10 pages, 0 becomes 1 and 99 becomes 10.
        pageNumber = Math.Min(Math.Max(pageNumber, 1), viewer.Document.PageCount);
        viewer.Renderer.PositionToPage(pageNumber - 1);
    }

    /// <summary>
    /// Scrolls to the line's page with its top coordinate truncated to an integer offset.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void GotoLine(PdfLine line)
    {
        if (viewer.Document == null)
            return;
        viewer.Renderer.PositionToPage(line.PageNumber - 1, (int)line.Top, 0);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void GotoSegment(PdfSegment segment)
    {
        if (viewer.Document == null)
            return;
        viewer.Renderer.PositionToPage(segment.PageNumber - 1, (int)segment.Top, 0);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void GotoWord(PdfWord word)
    {
        if (viewer.Document == null)
            return;
        viewer.Renderer.PositionToPage(word.PageNumber - 1, (int)word.Top, 0);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void GotoPhrase(PdfPhrase phrase)
    {
        if (viewer.Document == null)
            return;
        viewer.Renderer.PositionToPage(phrase.PageNumber - 1, (int)phrase.Top, 0);
    }

    /// <summary>
    /// Renderer.Page is zero-based, so passing it unchanged to the one-based GotoPage lands one
    /// page earlier: viewing page index 3 (the fourth page) goes to page 3, index 2.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void PrevPage()
    {
        if (viewer.Document == null)
            return;
        GotoPage(viewer.Renderer.Page);
    }

    /// <summary>
    /// Adding 2 converts zero-based to one-based and steps forward; from index 3 it asks for page
    /// 5, which GotoPage clamps on the last page.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void NextPage()
    {
        if (viewer.Document == null)
            return;
        GotoPage(viewer.Renderer.Page + 2);
    }

    /// <summary>
    /// Does nothing without a document; the value is handed to the renderer as is.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void SetZoom(float zoom)
    {
        if (viewer.Document == null)
            return;
        viewer.Renderer.Zoom = zoom;
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void ZoomIn()
    {
        if (viewer.Document == null)
            return;
        viewer.Renderer.ZoomIn();
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void ZoomOut()
    {
        if (viewer.Document == null)
            return;
        viewer.Renderer.ZoomOut();
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void RotateLeft()
    {
        if (viewer.Document == null)
            return;
        viewer.Renderer.RotateLeft();
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void RotateRight()
    {
        if (viewer.Document == null)
            return;
        viewer.Renderer.RotateRight();
    }

    /// <summary>
    /// Both fit commands go through FitPage so the current page is kept across the zoom-mode
    /// change.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void FitWidth()
    {
        if (viewer.Document == null)
            return;
        FitPage(PdfViewerZoomMode.FitWidth);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void FitHeight()
    {
        if (viewer.Document == null)
            return;
        FitPage(PdfViewerZoomMode.FitHeight);
    }

    /// <summary>
    /// Copies the renderer's current selection; with no document it does nothing.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void CopySelectionToClipboard()
    {
        if (viewer.Document == null)
            return;
        viewer.Renderer.CopySelectionToClipboard();
    }

    /// <summary>
    /// After the form is deserialized, the connector reference can finally be resolved and the
    /// stored section order applied to the toolbar.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Solution)]
    public void OnDeserializationComplete(object sender)
    {
        UpdateConnectorReference();
        EnsureToolbar();
    }

    /// <summary>
    /// Uses painting as a retry point for resolving the connector reference while the designer
    /// message is visible.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Solution)]
    protected override void OnPaint(PaintEventArgs args)
    {
        try
        {
            // The message is up while the reference still names only type information; once it no
            // longer does, resolution is tried again.
            if (lblMessage.Visible && !IsStillTypeInfo(out _, out _))
                UpdateConnectorReference();
        }
        finally
        {
            // Placed in finally so the control still paints if resolution throws, for example when
            // the index service is missing at run time.
            base.OnPaint(args);
        }
    }

    #region Annotations

    /// <summary>
    /// Gives the renderer a height value for a zero-based page from the connector's page data, and
    /// 0 when there is no connector or the index is out of range.
    /// </summary>
    private double HeightInversionCallback(int pageNumber)
    {
        if (mConnector == null)
            return 0;
        if (pageNumber >= mConnector.Pages.Length || pageNumber < 0)
            return 0;
        // A positive InternalHeight yields 0; only a zero or negative value is passed back as is.
        if (mConnector.Pages[pageNumber].InternalHeight > 0)
            return 0;
        return mConnector.Pages[pageNumber].InternalHeight;
    }
    #endregion

    #region Toolbar related

    /// <summary>
    /// Normalizes the order string before rebuilding, so the rebuild only sees known section names.
    /// </summary>
    private void EnsureToolbar()
    {
        CleanToolbarText();
        CleanToolbarDisplay();
    }

    /// <summary>
    /// Removes every toolbar item and re-adds each known section in the order given, applying the
    /// matching Toolbar*Section flag to each item's visibility.
    /// </summary>
    private void CleanToolbarDisplay()
    {
        // Lower-cased so names match regardless of how they were typed.
        var sections = mToolbarSelectionOrder.ToLower().Split('|');
        tspMain.Items.Clear();
        foreach (var section in sections)
        {
            // Unknown or empty names match no case and add nothing.
            switch (section)
            {
                case "file":
                    tspMain.Items.Add(btnPrint);
                    tspMain.Items.Add(tspSep6);
                    btnPrint.Visible = mToolbarFileSection;
                    tspSep6.Visible = mToolbarFileSection;
                    break;
                case "page":
                    tspMain.Items.Add(lblPage);
                    tspMain.Items.Add(txtPage);
                    tspMain.Items.Add(lblPageOf);
                    tspMain.Items.Add(txtOf);
                    tspMain.Items.Add(btnPageLeft);
                    tspMain.Items.Add(btnPageRight);
                    tspMain.Items.Add(tspSep1);
                    lblPage.Visible = mToolbarPageSection;
                    txtPage.Visible = mToolbarPageSection;
                    lblPageOf.Visible = mToolbarPageSection;
                    txtOf.Visible = mToolbarPageSection;
                    btnPageLeft.Visible = mToolbarPageSection;
                    btnPageRight.Visible = mToolbarPageSection;
                    tspSep1.Visible = mToolbarPageSection;
                    break;
                case "zoom":
                    tspMain.Items.Add(lblZoom);
                    tspMain.Items.Add(txtZoom);
                    tspMain.Items.Add(btnZoomPlus);
                    tspMain.Items.Add(btnZoomMinus);
                    tspMain.Items.Add(btnFitWidth);
                    tspMain.Items.Add(btnBitHeight);
                    tspMain.Items.Add(tspSep2);
                    // As in ToolbarZoomSection, the zoom label and text box are always hidden.
                    lblZoom.Visible = false;
                    txtZoom.Visible = false;
                    btnZoomPlus.Visible = mToolbarZoomSection;
                    btnZoomMinus.Visible = mToolbarZoomSection;
                    btnFitWidth.Visible = mToolbarZoomSection;
                    btnBitHeight.Visible = mToolbarZoomSection;
                    tspSep2.Visible = mToolbarZoomSection;
                    break;
                case "rotate":
                    tspMain.Items.Add(btnRotateLeft);
                    tspMain.Items.Add(btnRotateRight);
                    tspMain.Items.Add(tspSep3);
                    btnRotateLeft.Visible = mToolbarRotateSection;
                    btnRotateRight.Visible = mToolbarRotateSection;
                    tspSep3.Visible = mToolbarRotateSection;
                    break;
                case "search":
                    tspMain.Items.Add(lblSearch);
                    tspMain.Items.Add(txtSearch);
                    tspMain.Items.Add(btnSearch);
                    tspMain.Items.Add(txtSearchOn);
                    tspMain.Items.Add(lblSearchOf);
                    tspMain.Items.Add(txtSearchOf);
                    tspMain.Items.Add(btnSearchPrev);
                    tspMain.Items.Add(btnSearchNext);
                    tspMain.Items.Add(tspSep4);
                    lblSearch.Visible = mToolbarSearchSection;
                    txtSearch.Visible = mToolbarSearchSection;
                    btnSearch.Visible = mToolbarSearchSection;
                    txtSearchOn.Visible = mToolbarSearchSection;
                    lblSearchOf.Visible = mToolbarSearchSection;
                    txtSearchOf.Visible = mToolbarSearchSection;
                    btnSearchPrev.Visible = mToolbarSearchSection;
                    btnSearchNext.Visible = mToolbarSearchSection;
                    tspSep4.Visible = mToolbarSearchSection;
                    break;
                case "dev":
                    tspMain.Items.Add(ddDev);
                    tspMain.Items.Add(tspSep5);
                    ddDev.Visible = mToolbarDevSection;
                    tspSep5.Visible = mToolbarDevSection;
                    break;
            }
        }
    }

    /// <summary>
    /// Rewrites the order string into its canonical form: known names are kept in the given order
    /// with fixed capitalization, unknown names are dropped, and every missing section is appended.
    /// </summary>
    private void CleanToolbarText()
    {
        // A blank order falls back to the default layout.
        if (string.IsNullOrWhiteSpace(mToolbarSelectionOrder))
            mToolbarSelectionOrder = DEFAULT_TOOLBAR_SELECTION_ORDER;
        var sections = mToolbarSelectionOrder.ToLower().Split('|');
        var page = false;
        var zoom = false;
        var rotate = false;
        var search = false;
        var dev = false;
        var file = false;
        var result = string.Empty;
        foreach (var section in sections)
        {
            // A separator is added before a section only if the result doesn't already end in one,
            // so an unknown name doesn't leave a doubled bar behind a known one.
            if (result.Length > 0 && result[result.Length - 1] != '|')
                result += "|";
            // A repeated name is written again and not collapsed.
            switch (section)
            {
                case "page":
                    page = true;
                    result += "Page";
                    break;
                case "zoom":
                    zoom = true;
                    result += "Zoom";
                    break;
                case "rotate":
                    rotate = true;
                    result += "Rotate";
                    break;
                case "search":
                    search = true;
                    result += "Search";
                    break;
                case "dev":
                    dev = true;
                    result += "Dev";
                    break;
                case "file":
                    file = true;
                    result += "File";
                    break;
            }
        }
        // Missing sections are appended in the fixed order Page, Zoom, Rotate, Search, Dev, File;
        // for "search" the result is "Search|Page|Zoom|Rotate|Dev|File".
        if (!page)
        {
            if (result.Length > 0)
                result += "|";
            result += "Page";
        }
        if (!zoom)
        {
            if (result.Length > 0)
                result += "|";
            result += "Zoom";
        }
        if (!rotate)
        {
            if (result.Length > 0)
                result += "|";
            result += "Rotate";
        }
        if (!search)
        {
            if (result.Length > 0)
                result += "|";
            result += "Search";
        }
        if (!dev)
        {
            if (result.Length > 0)
                result += "|";
            result += "Dev";
        }
        if (!file)
        {
            if (result.Length > 0)
                result += "|";
            result += "File";
        }
        // The normalized string replaces the stored value, which is what the property getter then
        // returns.
        mToolbarSelectionOrder = result;
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Opens a new file in the viewer and resets page, zoom, message and annotation state; null and
    /// blank names clear the current file.
    /// </summary>
    private void SetFileName(string newFileName)
    {
        // A connector this control built for the old file is dropped so EnsureConnector builds a
        // fresh one for the new file.
        if (mConnector != null && mConnector == mAutoConnector)
            mConnector = null;
        // Null only clears the stored name; the open document is left as it is.
        if (newFileName == null)
        {
            mFileName = ExpandableFilePath.Empty;
            return;
        }
        var fileName = new ExpandableFilePath(newFileName);
        // A blank path closes the viewer and clears the name.
        if (string.IsNullOrWhiteSpace(fileName))
        {
            Close();
            mFileName = ExpandableFilePath.Empty;
            return;
        }
        Close();
        // The stored name is the result of SecurityUtils.GetSecureFileName, and loading uses that
        // result, not the caller's string.
        var secureFileName = SecurityUtils.GetSecureFileName(fileName, true);
        mFileName = secureFileName;
        if (string.IsNullOrWhiteSpace(mFileName))
            return;
        // A missing file leaves the name stored but loads nothing.
        if (!File.Exists(mFileName))
            return;
        // In the designer the folder type is recorded on the path value.
        if (Site != null && Site.DesignMode)
        {
            mFileName.Folder = ExpandableFilePath.GetFolderType(mFileName.FilePath);
        }
        try
        {
            // The previous document is disposed before the replacement is loaded.
            viewer.Document?.Dispose();
            // Read the actual file into a buffer and load from the buffer to avoid locking issues
            var data = File.ReadAllBytes(secureFileName);
            var ms = new MemoryStream(data);
            // Load the document
            NativeMethods.EnsureInitialized(EnvironmentProperties.ApplicationPath);
            viewer.Document = PdfDocument.Load(ms);
        }
        catch (Exception ex)
        {
            // A load failure is traced and published; the remaining UI updates are skipped.
            Diagnostic.TraceInfo(TraceCategory.PDF, this, $"Exception trying to open the file {secureFileName}.");
            Diagnostic.PublishException(ex);
            return;
        }
        // Only after a successful load are the page counters, zoom text and message label updated.
        UpdatePageInfo();
        txtZoom.Text = viewer.Renderer.Zoom.ToString(CultureInfo.InvariantCulture);
        lblMessage.Visible = false;
        // May create a private connector through EnsureConnector when none is attached.
        SetupAnnotations();
        if (mConnector != null)
        {
            //Just in case the file was closed and reopened, we need to reset the HasFormFields flag on the renderer.
            viewer.Renderer.HasFormFields = mConnector.HasFormFields;
        }
    }

    /// <summary>
    /// Copies the connector's text and highlight annotations onto the renderer after clearing the
    /// old ones.
    /// </summary>
    private void SetupAnnotations()
    {
        if (!EnsureConnector())
            return;
        // Both annotation kinds are cleared first, so annotations from an earlier file don't
        // remain.
        viewer.Renderer.ClearHighlightAnnotations();
        viewer.Renderer.ClearTextAnnotations();
        // When the connector reports no annotations, the pages are not walked at all.
        if (mConnector.AnnotationCount == 0)
            return;
        foreach (var page in mConnector.Pages)
        {
            if (page.AnnotationCount == 0)
                continue;
            foreach (var annotation in page.Annotations)
            {
                switch (annotation.AnnotationType)
                {
                    case AnnotationType.Text:
                        // The connector's one-based page number is converted to the renderer's
                        // zero-based index.
                        viewer.Renderer.SetTextAnnotation(page.PageNumber - 1,
                                                              new PointF((float)annotation.Left, (float)annotation.Top),
                                                              new PointF((float)annotation.Right, (float)annotation.Bottom),
                                                              annotation.Text);
                        break;
                    case AnnotationType.Highlight:
                        // The annotation's colour is given alpha 0x80 so the highlight is
                        // semi-transparent.
                        viewer.Renderer.SetHighlightAnnotation(page.PageNumber - 1,
                                                                   new PointF((float)annotation.Left, (float)annotation.Top),
                                                                   new PointF((float)annotation.Right,
                                                                              (float)annotation.Bottom), Color.FromArgb(0x80, annotation.Color),
                                                                   annotation.Text);
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Makes the given connector current: moves the event handlers from the old connector to the
    /// new one and shows the connector's file, or clears the view for null or a closed connector.
    /// </summary>
    private void UpdateConnector(PdfConnector.PdfConnector connector)
    {
        // Any designer message is hidden, since a concrete connector is now being applied.
        lblMessage.Visible = false;
        //Unhook file open or save events
        if (mConnector != null)
        {
            mConnector.FileOpened -= ConnectorOnFileOpened;
            mConnector.OutputSaved -= ConnectorOnOutputSaved;
        }
        // The old connector's handlers are removed before the swap, so it can no longer trigger
        // reloads here.
        mConnector = connector;
        //Close what was open if the connector was null
        if (mConnector == null)
        {
            SetFileName(string.Empty);
            return;
        }
        //If the connector currently had an open file, set it, otherwise we could empty out our document.
        if (mConnector.IsOpen)
        {
            // Starts from the input file name and switches to OutputName only after a save to a
            // different name.
            var fileName = mConnector.FileName;
            
            //if the connector has a different OutputName (since there's no save until the connector gets closed)
            if (mConnector.HasSaved && 
                !string.IsNullOrWhiteSpace(mConnector.OutputName) &&
                mConnector.FileName != mConnector.OutputName)
            {
                fileName = mConnector.OutputName;
            }

            // Loads the chosen file, then copies the connector's form-field flag to the renderer
            // and the document.
            SetFileName(fileName);
            //Set the flag that tells the renderer whether there are form fields
            viewer.Renderer.HasFormFields = mConnector.HasFormFields;
            //viewer.Document is a wrapped Document. You can override the HasFormFields to true if you have read the 
            //file in  as a PdfReader with flattened form-fields.
            if (viewer.Document != null)
                viewer.Document.HasFormFields = mConnector.HasFormFields;
        }
        else
        {
            // A connector that isn't open clears the viewer rather than leaving the previous file
            // shown.
            SetFileName(string.Empty);
        }
        //Hook file open or save events
        mConnector.FileOpened -= ConnectorOnFileOpened;
        // Each handler is removed before it is added, so calling this again with the same
        // connector leaves one subscription, not two.
        mConnector.FileOpened += ConnectorOnFileOpened;
        mConnector.OutputSaved -= ConnectorOnOutputSaved;
        mConnector.OutputSaved += ConnectorOnOutputSaved;
    }


    /// <summary>
    /// Reloads the viewer when the current connector opens a file, choosing the saved output name
    /// when it differs from the input.
    /// </summary>
    private void ConnectorOnFileOpened(object sender, EventArgs eventArgs)
    {
        var connector = sender as PdfConnector.PdfConnector;
        if (connector == null)
            return;
        // Events from a connector that is no longer current are ignored.
        if (connector != mConnector)
            return;

        var fileName = connector.FileName;

        //if the connector has a different OutputName (since there's no save until the connector gets closed)
        if (connector.HasSaved && 
            !string.IsNullOrWhiteSpace(connector.OutputName) &&
            connector.FileName != connector.OutputName)
        {
            fileName = connector.OutputName;
        }

        SetFileName(fileName);
    }

    /// <summary>
    /// Refreshes the viewer after the current connector saves its output.
    /// </summary>
    private void ConnectorOnOutputSaved(object sender, EventArgs eventArgs)
    {
        var connector = sender as PdfConnector.PdfConnector;
        if (connector == null)
            return;
        if (connector != mConnector)
            return;

        var fileName = connector.FileName;

        //if the connector has a different OutputName (since there's no save until the connector gets closed)
        if (connector.HasSaved &&
            !string.IsNullOrWhiteSpace(connector.OutputName) &&
            connector.FileName != connector.OutputName)
        {
            fileName = connector.OutputName;
        }

        //SetFileName will pull down the old file, although this may still be locked.
        //If that's the case, then do a mere reload instead
        if (mFileName == fileName)
        {
            // The same path is reloaded in place, keeping the scroll position, instead of going
            // through SetFileName.
            Reload();
            return;
        }

        // A different path is opened as a new file.
        SetFileName(fileName);
    }

    /// <summary>
    /// Resolves mConnectorRef into a live connector and applies it, or clears the view and, in the
    /// designer, explains where the file will come from.
    /// </summary>
    private void UpdateConnectorReference()
    {
        lblMessage.Visible = false;
        if (IsConnectorNull())
        {
            // With no reference, the connector field is cleared without changing the open
            // document.
            mConnector = null;
            return;
        }
        var pdfConnector = GetPdfConnectorFromRef();
        if (pdfConnector == null)
        {
            // An unresolved reference clears the current file before the message is decided.
            SetFileName(string.Empty);
            //During design time, we can't get to it yet since we're loading the serialized form, can possibly display an instructive message.
            if (IsStillTypeInfo(out var containerName, out var componentName))
            {
                // Shown only while the reference resolves to type information, which carries the
                // component and container names.
                lblMessage.Text = $"The PDF file will be taken from the {componentName} component in the {containerName} container";
                lblMessage.Visible = true;
            }
            return;
        }
        UpdateConnector(pdfConnector);
    }

    /// <summary>
    /// Returns the live connector for mConnectorRef, or null when there is no reference, no site,
    /// the site is in build mode, or the instance isn't a PdfConnector.
    /// </summary>
    private PdfConnector.PdfConnector GetPdfConnectorFromRef()
    {
        if (IsConnectorNull())
            return null;
        if (Site == null)
            return null;
        if (ComponentSite.InBuildMode(this))
            return null;
        // A missing index service throws at run time but only returns null in the designer.
        if (!(Site.GetService(typeof(IComponentIndexService)) is IComponentIndexService service))
        {
            if (!Site.DesignMode)
                throw new ServiceNotAvailableException(typeof(IComponentIndexService));
            return null;
        }
        var connector = service.GetInstance(mConnectorRef);
        var pdfConnector = connector as PdfConnector.PdfConnector;
        return pdfConnector;
    }


    /// <summary>
    /// Reports whether the reference currently resolves to type information rather than an
    /// instance, and if so returns the parent container's name and the component's name.
    /// </summary>
    private bool IsStillTypeInfo(out string componentContainer, out string componentName)
    {
        componentContainer = string.Empty;
        componentName = string.Empty;
        if (IsConnectorNull())
            return false;
        if (Site == null)
            return false;
        if (ComponentSite.InBuildMode(this))
            return false;
        if (!(Site.GetService(typeof(IComponentIndexService)) is IComponentIndexService service))
        {
            if (!Site.DesignMode)
                throw new ServiceNotAvailableException(typeof(IComponentIndexService));
            return false;
        }
        var connector = service.GetInstance(mConnectorRef);
        // Any other result, including a live connector, gives false with both names empty.
        var componentTypeInfo = connector as ComponentTypeInfo;
        if (componentTypeInfo == null)
            return false;
        componentContainer = componentTypeInfo.Parent.Name;
        componentName = componentTypeInfo.Name;
        return true;
    }

    /// <summary>
    /// True for a null or empty identity, and also for one whose string form is empty.
    /// </summary>
    private bool IsConnectorNull()
    {
        return ComponentIdentity.IsNullOrEmpty(mConnectorRef) || mConnectorRef.ToString() == string.Empty;
    }

    /// <summary>
    /// Builds and shows a modal prompt with OK and Cancel; returns the typed text on OK and an
    /// empty string on any other result.
    /// </summary>
    private string InputBox(string title, string prompt, string initialValue)
    {
        var form = new Form();
        var label = new Label();
        var textBox = new TextBox();
        var buttonOk = new Button();
        var buttonCancel = new Button();
        form.Text = title;
        label.Text = prompt;
        textBox.Text = initialValue;
        buttonOk.Text = @"OK";
        buttonCancel.Text = @"Cancel";
        buttonOk.DialogResult = DialogResult.OK;
        buttonCancel.DialogResult = DialogResult.Cancel;
        label.SetBounds(9, 20, 372, 13);
        textBox.SetBounds(12, 36, 372, 20);
        buttonOk.SetBounds(228, 72, 75, 23);
        buttonCancel.SetBounds(309, 72, 75, 23);
        label.AutoSize = true;
        textBox.Anchor |= AnchorStyles.Right;
        buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
        form.ClientSize = new Size(396, 107);
        form.Controls.AddRange(new Control[] { label, textBox, buttonOk, buttonCancel });
        // The width becomes at least 300, or the label's right edge plus 10 when that is wider: a
        // label ending at 350 gives 360.
        form.ClientSize = new Size(Math.Max(300, label.Right + 10), form.ClientSize.Height);
        form.FormBorderStyle = FormBorderStyle.FixedDialog;
        form.StartPosition = FormStartPosition.CenterScreen;
        form.MinimizeBox = false;
        form.MaximizeBox = false;
        form.AcceptButton = buttonOk;
        form.CancelButton = buttonCancel;
        // The prompt blocks until closed; AcceptButton and CancelButton map Enter and Esc to the
        // two results.
        var dialogResult = form.ShowDialog();
        if (dialogResult != DialogResult.OK)
            return string.Empty;
        return textBox.Text;
    }


    /// <summary>
    /// Makes sure a connector is available, building a private one from mFileName when needed;
    /// false means there is nothing to read annotations or layout data from.
    /// </summary>
    private bool EnsureConnector()
    {
        if (mConnector != null)
        {
            // A connector that already has a file name is used as is.
            if (!string.IsNullOrWhiteSpace(mConnector.FileName))
                return true;
        }
        // With no connector file and no file of its own, there is nothing to build from.
        if (string.IsNullOrWhiteSpace(mFileName))
            return false;
        try
        {
            // The connector gets the same file that is shown in the viewer.
            mConnector = new PdfConnector.PdfConnector
            {
                FileName = mFileName
            };
            // Recorded so SetFileName can tell this connector from one supplied from outside.
            mAutoConnector = mConnector;
            mConnector.SetInitializationComplete(true);
        }
        catch (Exception ex)
        {
            Diagnostic.TraceInfo(TraceCategory.PDF, this, $"Exception trying to set the file in the connector: {mFileName}.");
            Diagnostic.PublishException(ex);
            return false;
        }
        // Returns false after logging when setup throws.
        if (mConnector == null)
            return false;
        return true;
    }



    /// <summary>
    /// Debug view: outlines every line of every page, cycling the seven colours from red.
    /// </summary>
    private void HighlightLines()
    {
        // Old highlights are cleared even when no connector can be obtained, so a failure still
        // leaves a clean page.
        viewer.Renderer.ClearHighlights();
        // A fresh cycle per call, so each run starts at red.
        var rainbowColors = new RainbowColors();
        if (!EnsureConnector())
            return;
        foreach (var page in mConnector.Pages)
        {
            foreach (var line in page.PdfLines)
            {
                viewer.Renderer.SetHighlight(page.PageNumber - 1,
                                                 new PointF((float)line.Left, (float)line.Top),
                                                 new PointF((float)line.Right, (float)line.Bottom),
                                                 rainbowColors.GetColor());
                rainbowColors.Next();
            }
        }
    }

    /// <summary>
    /// Same as HighlightLines, over the connector's segments.
    /// </summary>
    private void HighlightSegments()
    {
        viewer.Renderer.ClearHighlights();
        var rainbowColors = new RainbowColors();
        if (!EnsureConnector())
            return;
        foreach (var page in mConnector.Pages)
        {
            foreach (var segment in page.PdfSegments)
            {
                viewer.Renderer.SetHighlight(page.PageNumber - 1,
                                                 new PointF((float)segment.Left, (float)segment.Top),
                                                 new PointF((float)segment.Right, (float)segment.Bottom),
                                                 rainbowColors.GetColor());
                rainbowColors.Next();
            }
        }
    }

    /// <summary>
    /// Same as HighlightLines, over the connector's words.
    /// </summary>
    private void HighlightWords()
    {
        viewer.Renderer.ClearHighlights();
        var rainbowColors = new RainbowColors();
        if (!EnsureConnector())
            return;
        foreach (var page in mConnector.Pages)
        {
            foreach (var word in page.PdfWords)
            {
                viewer.Renderer.SetHighlight(page.PageNumber - 1,
                                                 new PointF((float)word.Left, (float)word.Top),
                                                 new PointF((float)word.Right, (float)word.Bottom),
                                                 rainbowColors.GetColor());
                rainbowColors.Next();
            }
        }
    }

    /// <summary>
    /// Removes the diagnostic and search highlights; annotations are left in place.
    /// </summary>
    private void HighlightNone()
    {
        viewer.Renderer.ClearHighlights();
    }

    /// <summary>
    /// Writes each page's lines with their numbers to a new text file in the temp folder and opens
    /// it with the shell's default handler.
    /// </summary>
    private void ShowLines()
    {
        if (!EnsureConnector())
            return;
        // A new GUID per call gives a new file name each time.
        var fileName = Path.GetTempPath() + Guid.NewGuid() + ".txt";
        using (var stream = File.CreateText(fileName))
        {
            foreach (var page in mConnector.Pages)
            {
                stream.WriteLine($"Page {page.PageNumber} lines");
                foreach (var line in page.PdfLines)
                {
                    stream.WriteLine($"  {line.LineNumber}: {line.Text}");
                }
            }
        }
        // UseShellExecute hands the .txt file to whatever program the system associates with it.
        Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Normal });
    }

    /// <summary>
    /// Same as ShowLines, listing segments with their segment numbers.
    /// </summary>
    private void ShowSegments()
    {
        if (!EnsureConnector())
            return;
        var fileName = Path.GetTempPath() + Guid.NewGuid() + ".txt";
        using (var stream = File.CreateText(fileName))
        {
            foreach (var page in mConnector.Pages)
            {
                stream.WriteLine($"Page {page.PageNumber} segments");
                foreach (var segment in page.PdfSegments)
                {
                    stream.WriteLine($"  {segment.SegmentNumber}: {segment.Text}");
                }
            }
        }
        Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Normal });
    }

    /// <summary>
    /// Same as ShowLines, listing words with their word numbers.
    /// </summary>
    private void ShowWords()
    {
        if (!EnsureConnector())
            return;
        var fileName = Path.GetTempPath() + Guid.NewGuid() + ".txt";
        using (var stream = File.CreateText(fileName))
        {
            foreach (var page in mConnector.Pages)
            {
                stream.WriteLine($"Page {page.PageNumber} words");
                foreach (var word in page.PdfWords)
                {
                    stream.WriteLine($"  {word.WordNumber}: {word.Text}");
                }
            }
        }
        Process.Start(new ProcessStartInfo(fileName) { UseShellExecute = true, WindowStyle = ProcessWindowStyle.Normal });
    }

    /// <summary>
    /// Lets a developer change the connector's line threshold through a prompt; works only on an
    /// open connector.
    /// </summary>
    private void SetLineThreshold()
    {
        if (!EnsureConnector())
            return;
        if (!mConnector.IsOpen)
            return;
        // The current value is shown with invariant formatting as the default answer.
        var result = InputBox("Set Line Threshold", "Line Threshold", mConnector.LineThreshold.ToString(CultureInfo.InvariantCulture));
        if (string.IsNullOrWhiteSpace(result))
            return;
        if (!double.TryParse(result, out var lineThreshold))
            return;
        // The connector is closed before the threshold is changed.
        mConnector.Close();
        mConnector.LineThreshold = lineThreshold;
        var open = mConnector.IsOpen;
    }

    /// <summary>
    /// Same prompt-and-apply flow as SetLineThreshold, for the segment threshold.
    /// </summary>
    private void SetSegmentThreshold()
    {
        if (!EnsureConnector())
            return;
        if (!mConnector.IsOpen)
            return;
        var result = InputBox("Set Segment Threshold", "Segment Threshold", mConnector.SegmentThreshold.ToString(CultureInfo.InvariantCulture));
        if (string.IsNullOrWhiteSpace(result))
            return;
        if (!double.TryParse(result, out var segmentThreshold))
            return;
        mConnector.Close();
        mConnector.SegmentThreshold = segmentThreshold;
        var open = mConnector.IsOpen;
    }

    /// <summary>
    /// Same prompt-and-apply flow as SetLineThreshold, for the word threshold.
    /// </summary>
    private void SetWordThreshold()
    {
        if (!EnsureConnector())
            return;
        if (!mConnector.IsOpen)
            return;
        var result = InputBox("Set Word Threshold", "Word Threshold", mConnector.WordThreshold.ToString(CultureInfo.InvariantCulture));
        if (string.IsNullOrWhiteSpace(result))
            return;
        if (!double.TryParse(result, out var wordThreshold))
            return;
        mConnector.Close();
        mConnector.WordThreshold = wordThreshold;
        var open = mConnector.IsOpen;
    }

    /// <summary>
    /// Forwards the renderer's selection event with the page made one-based, so subscribers never
    /// see renderer indexes.
    /// </summary>
    private void Viewer_TextSelected(object sender, PdfiumViewer.TextSelectedEventArgs args)
    {
        OnTextSelected(args.PrevText, args.SelectedText, args.PageNumber + 1, args.Left, args.Top, args.Right, args.Bottom);
    }

    /// <summary>
    /// Same forwarding and page conversion for selection changes.
    /// </summary>
    private void Viewer_SelectionChanged(object sender, PdfiumViewer.TextSelectedEventArgs args)
    {
        OnSelectionChanged(args.PrevText, args.SelectedText, args.PageNumber + 1, args.Left, args.Top, args.Right, args.Bottom);
    }

    /// <summary>
    /// Switches zoom mode and restores the page that was showing beforehand.
    /// </summary>
    private void FitPage(PdfViewerZoomMode zoomMode)
    {
        var pageNumber = viewer.Renderer.Page;
        viewer.ZoomMode = zoomMode;
        // Zoom is reset to 1 after the mode change.
        viewer.Renderer.Zoom = 1;
        // The saved page is set again so the view stays on the same page.
        viewer.Renderer.Page = pageNumber;
    }

    /// <summary>
    /// Shows the hit at mMatchIndex and scrolls to it; callers must ensure mMatches is non-empty
    /// and the index is in range.
    /// </summary>
    private void HighlightMatch()
    {
        var pdfMatch = mMatches[mMatchIndex];
        var pg = pdfMatch.Page;

        viewer.Renderer.ClearHighlights();
        // All marks every other hit with SearchResultColor and selects the current one; Single
        // only selects the current one.
        switch (SearchHighlightMode)
        {
            case SearchHighlight.All:
                foreach (var match in mMatches)
                {
                    // The current hit is found by comparing each entry with == against the one
                    // read at mMatchIndex.
                    if (match == pdfMatch)
                    {
                        viewer.Renderer.SelectText(pdfMatch);
                    }
                    else
                    {
                        viewer.Renderer.SetHighlight(match.Page, match.TopLeft, match.BottomRight, mSearchResultColor);
                    }
                }
                break;
            case SearchHighlight.Single:
                viewer.Renderer.SelectText(pdfMatch);
                break;
        }
        // Scrolls to the hit's page with its top edge, minus the height value from
        // HeightInversionCallback, as the vertical offset.
        viewer.Renderer.PositionToPage(pg, (int)(pdfMatch.TopLeft.Y - HeightInversionCallback(pg)), 0);
    }

    /// <summary>
    /// Resets results and cursor together, so the cursor can't point past an empty list.
    /// </summary>
    private void ClearMatches()
    {
        mMatches.Clear();
        mMatchIndex = 0;
    }

    /// <summary>
    /// Writes the one-based position and the total; index 0 of 5 hits shows "1" of "5", and no hits
    /// shows "0" of "0".
    /// </summary>
    private void UpdateSearchValues()
    {
        if (mMatches.Count == 0)
        {
            txtSearchOn.Text = "0";
            txtSearchOf.Text = "0";
            return;
        }
        txtSearchOn.Text = (mMatchIndex + 1).ToString();
        txtSearchOf.Text = mMatches.Count.ToString();
    }

    /// <summary>
    /// Refreshes the page text boxes, one-based current page over page count.
    /// </summary>
    private void UpdatePageInfo()
    {
        // Cleared first so nothing stale remains when there is no document.
        txtPage.Text = string.Empty;
        txtOf.Text = string.Empty;
        if (viewer.Document == null)
            return;
        txtPage.Text = (viewer.Renderer.Page + 1).ToString();
        txtOf.Text = viewer.Document.PageCount.ToString();
    }

    #endregion

    #region Control handlers

    /// <summary>
    /// Keeps the zoom text box in step with the renderer, using invariant formatting.
    /// </summary>
    private void Viewer_ZoomChanged(object sender, EventArgs eventArgs)
    {
        txtZoom.Text = viewer.Renderer.Zoom.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Wired to the renderer's DisplayRectangleChanged, so scrolling onto a new page updates the
    /// page box.
    /// </summary>
    private void Viewer_CurrentPageChanged(object sender, EventArgs args)
    {
        UpdatePageInfo();
    }

    private void Viewer_Resize(object sender, EventArgs e)
    {
        UpdatePageInfo();
    }

    /// <summary>
    /// Jumps to the typed page when Enter is pressed in the page box.
    /// </summary>
    private void txtPage_KeyDown(object sender, KeyEventArgs args)
    {
        if (args.KeyCode != Keys.Enter)
            return;
        // Marked handled so the Enter key isn't processed further.
        args.Handled = true;
        // Non-numeric text is ignored; out-of-range numbers are clamped by GotoPage.
        if (!int.TryParse(txtPage.Text, out var page))
            return;
        GotoPage(page);
    }

    private void btnPageLeft_Click(object sender, EventArgs args)
    {
        PrevPage();
    }

    private void btnPageRight_Click(object sender, EventArgs args)
    {
        NextPage();
    }

    private void btnFitWidth_Click(object sender, EventArgs args)
    {
        FitWidth();
    }

    private void btnFitHeight_Click(object sender, EventArgs args)
    {
        FitHeight();
    }

    /// <summary>
    /// Applies the typed zoom on Enter; text that doesn't parse as a float is ignored.
    /// </summary>
    private void txtZoom_KeyDown(object sender, KeyEventArgs args)
    {
        if (args.KeyCode != Keys.Enter)
            return;
        args.Handled = true;
        if (!float.TryParse(txtZoom.Text, out var zoom))
            return;
        SetZoom(zoom);
    }

    private void btnZoomPlus_Click(object sender, EventArgs args)
    {
        ZoomIn();
    }

    private void btnZoomMinus_Click(object sender, EventArgs args)
    {
        ZoomOut();
    }

    private void btnRotateLeft_Click(object sender, EventArgs args)
    {
        RotateLeft();
    }

    private void btnRotateRight_Click(object sender, EventArgs args)
    {
        RotateRight();
    }

    /// <summary>
    /// Runs a search on Enter; blank text does nothing, so earlier results stay.
    /// </summary>
    private void txtSearch_KeyDown(object sender, KeyEventArgs args)
    {
        if (args.KeyCode != Keys.Enter)
            return;
        args.Handled = true;
        var searchFor = txtSearch.Text;
        if (string.IsNullOrWhiteSpace(searchFor))
            return;
        Search(searchFor);
    }

    /// <summary>
    /// Same as pressing Enter in the search box.
    /// </summary>
    private void btnSearch_Click(object sender, EventArgs args)
    {
        var searchFor = txtSearch.Text;
        if (string.IsNullOrWhiteSpace(searchFor))
            return;
        Search(searchFor);
    }

    private void btnSearchPrev_Click(object sender, EventArgs args)
    {
        SearchPrev();
    }

    private void btnSearchNext_Click(object sender, EventArgs args)
    {
        SearchNext();
    }

    private void btnHighlightLines_Click(object sender, EventArgs e)
    {
        HighlightLines();
    }

    private void btnHighlightSegments_Click(object sender, EventArgs e)
    {
        HighlightSegments();
    }

    private void btnHighlightWords_Click(object sender, EventArgs e)
    {
        HighlightWords();
    }

    private void btnHighlightNone_Click(object sender, EventArgs e)
    {
        HighlightNone();
    }

    private void linesToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        ShowLines();
    }

    private void segmentsToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        ShowSegments();
    }

    private void wordsToolStripMenuItem1_Click(object sender, EventArgs e)
    {
        ShowWords();
    }

    private void lineThresholdToolStripMenuItem_Click(object sender, EventArgs e)
    {
        SetLineThreshold();
    }

    private void segmentThresholdToolStripMenuItem_Click(object sender, EventArgs e)
    {
        SetSegmentThreshold();
    }

    private void wordThresholdToolStripMenuItem_Click(object sender, EventArgs e)
    {
        SetWordThreshold();
    }

    /// <summary>
    /// Prints the current document after the user confirms a print dialog; does nothing without a
    /// document.
    /// </summary>
    private void btnPrint_Click(object sender, EventArgs e)
    {
        if (viewer.Document == null)
            return;
        using (var printDialog = new PrintDialog())
        {
            using (var doc = viewer.Document.CreatePrintDocument(PdfPrintMode.CutMargin))
            {
                // Lets the user choose a page range, which is preset to the whole document.
                printDialog.AllowSomePages = true;
                printDialog.Document = doc;
                //Use native PrintDialog it look more modern and eliminate sending
                //output to file.
                printDialog.UseEXDialog = true;
                // The range is filled in before the dialog opens so the user starts from all
                // pages.
                printDialog.Document.PrinterSettings.FromPage = 1;
                printDialog.Document.PrinterSettings.ToPage = viewer.Document.PageCount;
                if (printDialog.ShowDialog(FindForm()) != DialogResult.OK)
                    return;
                // A start page past the end of the document cancels the print.
                if (printDialog.Document.PrinterSettings.FromPage > viewer.Document.PageCount)
                    return;
                // Failures while printing are not reported to the user.
                try
                {
                    printDialog.Document.Print();
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

    }

    #endregion

    #region ICustomControlSelector

    /// <summary>
    /// Returns the connector interface for any property name, so the selection editor only lists
    /// components implementing IPdfConnector.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Solution)]
    public Type GetInterfaceType(string propertyName)
    {
        return typeof(IPdfConnector);
    }

    /// <summary>
    /// The parent control is reported as the owner for the selection editor.
    /// </summary>
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Solution)]
    public IComponent Owner => Parent;

    /// <summary>
    /// Always true, so the selection editor searches every control.
    /// </summary>
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Solution)]
    public bool SearchAllControls => true;

    #endregion

    #region Generated code

    /// <summary>
    /// Container disposed in Dispose.
    /// </summary>
    private IContainer components;
    /// <summary>
    /// Inner viewer that renders the document and raises the selection, zoom and scroll events
    /// handled here.
    /// </summary>
    private PdfiumViewer.PdfViewer viewer;
    /// <summary>
    /// Its item order is replaced at run time by CleanToolbarDisplay.
    /// </summary>
    private ToolStrip tspMain;
    private ToolStripSeparator tspSep1;
    private ToolStripSeparator tspSep2;
    private ToolStripSeparator tspSep3;
    private ToolStripSeparator tspSep4;
    private ToolStripSeparator tspSep5;
    private ToolStripSeparator tspSep6;
    private ToolStripLabel lblPage;
    private ToolStripTextBox txtPage;
    private ToolStripLabel lblPageOf;
    private ToolStripTextBox txtOf;
    private ToolStripButton btnPageLeft;
    private ToolStripButton btnPageRight;
    private ToolStripLabel lblZoom;
    private ToolStripTextBox txtZoom;
    private ToolStripButton btnZoomPlus;
    private ToolStripButton btnZoomMinus;
    private ToolStripButton btnFitWidth;
    private ToolStripButton btnBitHeight;
    private ToolStripButton btnRotateLeft;
    private ToolStripButton btnRotateRight;
    private ToolStripLabel lblSearch;
    private ToolStripTextBox txtSearch;
    private ToolStripButton btnSearch;
    private ToolStripButton btnSearchNext;
    private ToolStripButton btnSearchPrev;
    private ToolStripTextBox txtSearchOn;
    private ToolStripTextBox txtSearchOf;
    private ToolStripLabel lblSearchOf;
    private ToolStripDropDownButton ddDev;
    private ToolStripMenuItem btnHighlight;
    private ToolStripMenuItem btnHighlightLines;
    private ToolStripMenuItem btnHighlightSegments;
    private ToolStripMenuItem btnHighlightWords;
    private ToolStripMenuItem btnHighlightNone;
    private ToolStripMenuItem showToolStripMenuItem;
    private ToolStripMenuItem linesToolStripMenuItem1;
    private ToolStripMenuItem segmentsToolStripMenuItem1;
    private ToolStripMenuItem wordsToolStripMenuItem1;
    private ToolStripMenuItem setToolStripMenuItem;
    private ToolStripMenuItem lineThresholdToolStripMenuItem;
    private ToolStripMenuItem segmentThresholdToolStripMenuItem;
    private ToolStripMenuItem wordThresholdToolStripMenuItem;
    private ToolStripButton btnPrint;
    /// <summary>
    /// Fills the same area as the viewer and is added to Controls before it, so it sits in front
    /// and hides the viewer while visible.
    /// </summary>
    private Label lblMessage;

    /// <summary>
    /// Disposes the designer components before the base control.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and lays out the toolbar, the Dev menu, the message label and the inner viewer, and
    /// hooks each toolbar item to its handler; the initial item order here is replaced when
    /// EnsureToolbar rebuilds the toolbar.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(PdfViewer));
        tspMain = new ToolStrip();
        lblPage = new ToolStripLabel();
        txtPage = new ToolStripTextBox();
        lblPageOf = new ToolStripLabel();
        txtOf = new ToolStripTextBox();
        btnPageLeft = new ToolStripButton();
        btnPageRight = new ToolStripButton();
        tspSep1 = new ToolStripSeparator();
        lblZoom = new ToolStripLabel();
        txtZoom = new ToolStripTextBox();
        btnZoomPlus = new ToolStripButton();
        btnZoomMinus = new ToolStripButton();
        btnFitWidth = new ToolStripButton();
        btnBitHeight = new ToolStripButton();
        tspSep2 = new ToolStripSeparator();
        btnRotateLeft = new ToolStripButton();
        btnRotateRight = new ToolStripButton();
        tspSep3 = new ToolStripSeparator();
        lblSearch = new ToolStripLabel();
        txtSearch = new ToolStripTextBox();
        btnSearch = new ToolStripButton();
        txtSearchOn = new ToolStripTextBox();
        lblSearchOf = new ToolStripLabel();
        txtSearchOf = new ToolStripTextBox();
        btnSearchPrev = new ToolStripButton();
        btnSearchNext = new ToolStripButton();
        tspSep4 = new ToolStripSeparator();
        ddDev = new ToolStripDropDownButton();
        btnHighlight = new ToolStripMenuItem();
        btnHighlightLines = new ToolStripMenuItem();
        btnHighlightSegments = new ToolStripMenuItem();
        btnHighlightWords = new ToolStripMenuItem();
        btnHighlightNone = new ToolStripMenuItem();
        showToolStripMenuItem = new ToolStripMenuItem();
        linesToolStripMenuItem1 = new ToolStripMenuItem();
        segmentsToolStripMenuItem1 = new ToolStripMenuItem();
        wordsToolStripMenuItem1 = new ToolStripMenuItem();
        setToolStripMenuItem = new ToolStripMenuItem();
        lineThresholdToolStripMenuItem = new ToolStripMenuItem();
        segmentThresholdToolStripMenuItem = new ToolStripMenuItem();
        wordThresholdToolStripMenuItem = new ToolStripMenuItem();
        tspSep5 = new ToolStripSeparator();
        btnPrint = new ToolStripButton();
        tspSep6 = new ToolStripSeparator();
        lblMessage = new Label();
        viewer = new PdfiumViewer.PdfViewer();
        tspMain.SuspendLayout();
        SuspendLayout();
        // 
        // tspMain
        // 
        tspMain.Items.AddRange(new ToolStripItem[] { lblPage, txtPage, lblPageOf, txtOf, btnPageLeft, btnPageRight, tspSep1, lblZoom, txtZoom, btnZoomPlus, btnZoomMinus, btnFitWidth, btnBitHeight, tspSep2, btnRotateLeft, btnRotateRight, tspSep3, lblSearch, txtSearch, btnSearch, txtSearchOn, lblSearchOf, txtSearchOf, btnSearchPrev, btnSearchNext, tspSep4, ddDev, tspSep5, btnPrint, tspSep6 });
        tspMain.Location = new Point(0, 0);
        tspMain.Name = "tspMain";
        tspMain.Size = new Size(1128, 28);
        tspMain.TabIndex = 2;
        tspMain.Text = "tspMain";
        // 
        // lblPage
        // 
        lblPage.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblPage.Name = "lblPage";
        lblPage.Size = new Size(36, 25);
        lblPage.Text = "Page:";
        // 
        // txtPage
        // 
        txtPage.Name = "txtPage";
        txtPage.Size = new Size(30, 28);
        txtPage.KeyDown += txtPage_KeyDown;
        // 
        // lblPageOf
        // 
        lblPageOf.Name = "lblPageOf";
        lblPageOf.Size = new Size(21, 25);
        lblPageOf.Text = "of:";
        // 
        // txtOf
        // 
        txtOf.Name = "txtOf";
        txtOf.ReadOnly = true;
        txtOf.Size = new Size(30, 28);
        // 
        // btnPageLeft
        // 
        btnPageLeft.DisplayStyle = ToolStripItemDisplayStyle.Text;
        btnPageLeft.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnPageLeft.ImageTransparentColor = Color.Magenta;
        btnPageLeft.Name = "btnPageLeft";
        btnPageLeft.Size = new Size(25, 25);
        btnPageLeft.Text = "<";
        btnPageLeft.ToolTipText = "Previous Page";
        btnPageLeft.Click += btnPageLeft_Click;
        // 
        // btnPageRight
        // 
        btnPageRight.DisplayStyle = ToolStripItemDisplayStyle.Text;
        btnPageRight.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnPageRight.ImageTransparentColor = Color.Magenta;
        btnPageRight.Name = "btnPageRight";
        btnPageRight.Size = new Size(25, 25);
        btnPageRight.Text = ">";
        btnPageRight.ToolTipText = "Next Page";
        btnPageRight.Click += btnPageRight_Click;
        // 
        // tspSep1
        // 
        tspSep1.Name = "tspSep1";
        tspSep1.Size = new Size(6, 28);
        // 
        // lblZoom
        // 
        lblZoom.Name = "lblZoom";
        lblZoom.Size = new Size(42, 25);
        lblZoom.Text = "Zoom:";
        // 
        // txtZoom
        // 
        txtZoom.Name = "txtZoom";
        txtZoom.Size = new Size(30, 28);
        txtZoom.KeyDown += txtZoom_KeyDown;
        // 
        // btnZoomPlus
        // 
        btnZoomPlus.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnZoomPlus.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnZoomPlus.Image = (Image)resources.GetObject("btnZoomPlus.Image");
        btnZoomPlus.ImageTransparentColor = Color.Magenta;
        btnZoomPlus.Name = "btnZoomPlus";
        btnZoomPlus.Size = new Size(23, 25);
        btnZoomPlus.ToolTipText = "Zoom In";
        btnZoomPlus.Click += btnZoomPlus_Click;
        // 
        // btnZoomMinus
        // 
        btnZoomMinus.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnZoomMinus.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnZoomMinus.Image = (Image)resources.GetObject("btnZoomMinus.Image");
        btnZoomMinus.ImageTransparentColor = Color.Magenta;
        btnZoomMinus.Name = "btnZoomMinus";
        btnZoomMinus.Size = new Size(23, 25);
        btnZoomMinus.ToolTipText = "Zoom Out";
        btnZoomMinus.Click += btnZoomMinus_Click;
        // 
        // btnFitWidth
        // 
        btnFitWidth.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnFitWidth.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnFitWidth.Image = (Image)resources.GetObject("btnFitWidth.Image");
        btnFitWidth.ImageTransparentColor = Color.Magenta;
        btnFitWidth.Name = "btnFitWidth";
        btnFitWidth.Size = new Size(23, 25);
        btnFitWidth.ToolTipText = "Fit to Width";
        btnFitWidth.Click += btnFitWidth_Click;
        // 
        // btnBitHeight
        // 
        btnBitHeight.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnBitHeight.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnBitHeight.Image = (Image)resources.GetObject("btnBitHeight.Image");
        btnBitHeight.ImageTransparentColor = Color.Magenta;
        btnBitHeight.Name = "btnBitHeight";
        btnBitHeight.Size = new Size(23, 25);
        btnBitHeight.ToolTipText = "Fit to Height";
        btnBitHeight.Click += btnFitHeight_Click;
        // 
        // tspSep2
        // 
        tspSep2.Name = "tspSep2";
        tspSep2.Size = new Size(6, 28);
        // 
        // btnRotateLeft
        // 
        btnRotateLeft.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnRotateLeft.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnRotateLeft.Image = (Image)resources.GetObject("btnRotateLeft.Image");
        btnRotateLeft.ImageTransparentColor = Color.Magenta;
        btnRotateLeft.Name = "btnRotateLeft";
        btnRotateLeft.Size = new Size(23, 25);
        btnRotateLeft.ToolTipText = "Rotate Left";
        btnRotateLeft.Click += btnRotateLeft_Click;
        // 
        // btnRotateRight
        // 
        btnRotateRight.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnRotateRight.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnRotateRight.Image = (Image)resources.GetObject("btnRotateRight.Image");
        btnRotateRight.ImageTransparentColor = Color.Magenta;
        btnRotateRight.Name = "btnRotateRight";
        btnRotateRight.Size = new Size(23, 25);
        btnRotateRight.ToolTipText = "Rotate Right";
        btnRotateRight.Click += btnRotateRight_Click;
        // 
        // tspSep3
        // 
        tspSep3.Name = "tspSep3";
        tspSep3.Size = new Size(6, 28);
        // 
        // lblSearch
        // 
        lblSearch.Font = new Font("Segoe UI", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblSearch.Name = "lblSearch";
        lblSearch.Size = new Size(42, 25);
        lblSearch.Text = "Search";
        // 
        // txtSearch
        // 
        txtSearch.Name = "txtSearch";
        txtSearch.Size = new Size(150, 28);
        txtSearch.KeyDown += txtSearch_KeyDown;
        // 
        // btnSearch
        // 
        btnSearch.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnSearch.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnSearch.Image = (Image)resources.GetObject("btnSearch.Image");
        btnSearch.ImageTransparentColor = Color.Magenta;
        btnSearch.Name = "btnSearch";
        btnSearch.Size = new Size(23, 25);
        btnSearch.ToolTipText = "Execute Search";
        btnSearch.Click += btnSearch_Click;
        // 
        // txtSearchOn
        // 
        txtSearchOn.Name = "txtSearchOn";
        txtSearchOn.ReadOnly = true;
        txtSearchOn.Size = new Size(30, 28);
        // 
        // lblSearchOf
        // 
        lblSearchOf.Name = "lblSearchOf";
        lblSearchOf.Size = new Size(21, 25);
        lblSearchOf.Text = "of:";
        // 
        // txtSearchOf
        // 
        txtSearchOf.Name = "txtSearchOf";
        txtSearchOf.ReadOnly = true;
        txtSearchOf.Size = new Size(30, 28);
        // 
        // btnSearchPrev
        // 
        btnSearchPrev.DisplayStyle = ToolStripItemDisplayStyle.Text;
        btnSearchPrev.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnSearchPrev.ImageTransparentColor = Color.Magenta;
        btnSearchPrev.Name = "btnSearchPrev";
        btnSearchPrev.Size = new Size(25, 25);
        btnSearchPrev.Text = "<";
        btnSearchPrev.ToolTipText = "Previous Found Text";
        btnSearchPrev.Click += btnSearchPrev_Click;
        // 
        // btnSearchNext
        // 
        btnSearchNext.DisplayStyle = ToolStripItemDisplayStyle.Text;
        btnSearchNext.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        btnSearchNext.ImageTransparentColor = Color.Magenta;
        btnSearchNext.Name = "btnSearchNext";
        btnSearchNext.Size = new Size(25, 25);
        btnSearchNext.Text = ">";
        btnSearchNext.ToolTipText = "Next Found Text";
        btnSearchNext.Click += btnSearchNext_Click;
        // 
        // tspSep4
        // 
        tspSep4.Name = "tspSep4";
        tspSep4.Size = new Size(6, 28);
        // 
        // ddDev
        // 
        ddDev.DisplayStyle = ToolStripItemDisplayStyle.Image;
        ddDev.DropDownItems.AddRange(new ToolStripItem[] { btnHighlight, showToolStripMenuItem, setToolStripMenuItem });
        ddDev.Image = (Image)resources.GetObject("ddDev.Image");
        ddDev.ImageTransparentColor = Color.Magenta;
        ddDev.Name = "ddDev";
        ddDev.Size = new Size(29, 25);
        ddDev.Text = "Developer Options";
        // 
        // btnHighlight
        // 
        btnHighlight.DropDownItems.AddRange(new ToolStripItem[] { btnHighlightLines, btnHighlightSegments, btnHighlightWords, btnHighlightNone });
        btnHighlight.Name = "btnHighlight";
        btnHighlight.Size = new Size(124, 22);
        btnHighlight.Text = "Highlight";
        // 
        // btnHighlightLines
        // 
        btnHighlightLines.Name = "btnHighlightLines";
        btnHighlightLines.Size = new Size(126, 22);
        btnHighlightLines.Text = "Lines";
        btnHighlightLines.Click += btnHighlightLines_Click;
        // 
        // btnHighlightSegments
        // 
        btnHighlightSegments.Name = "btnHighlightSegments";
        btnHighlightSegments.Size = new Size(126, 22);
        btnHighlightSegments.Text = "Segments";
        btnHighlightSegments.Click += btnHighlightSegments_Click;
        // 
        // btnHighlightWords
        // 
        btnHighlightWords.Name = "btnHighlightWords";
        btnHighlightWords.Size = new Size(126, 22);
        btnHighlightWords.Text = "Words";
        btnHighlightWords.Click += btnHighlightWords_Click;
        // 
        // btnHighlightNone
        // 
        btnHighlightNone.Name = "btnHighlightNone";
        btnHighlightNone.Size = new Size(126, 22);
        btnHighlightNone.Text = "None";
        btnHighlightNone.Click += btnHighlightNone_Click;
        // 
        // showToolStripMenuItem
        // 
        showToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { linesToolStripMenuItem1, segmentsToolStripMenuItem1, wordsToolStripMenuItem1 });
        showToolStripMenuItem.Name = "showToolStripMenuItem";
        showToolStripMenuItem.Size = new Size(124, 22);
        showToolStripMenuItem.Text = "Show";
        // 
        // linesToolStripMenuItem1
        // 
        linesToolStripMenuItem1.Name = "linesToolStripMenuItem1";
        linesToolStripMenuItem1.Size = new Size(126, 22);
        linesToolStripMenuItem1.Text = "Lines";
        linesToolStripMenuItem1.Click += linesToolStripMenuItem1_Click;
        // 
        // segmentsToolStripMenuItem1
        // 
        segmentsToolStripMenuItem1.Name = "segmentsToolStripMenuItem1";
        segmentsToolStripMenuItem1.Size = new Size(126, 22);
        segmentsToolStripMenuItem1.Text = "Segments";
        segmentsToolStripMenuItem1.Click += segmentsToolStripMenuItem1_Click;
        // 
        // wordsToolStripMenuItem1
        // 
        wordsToolStripMenuItem1.Name = "wordsToolStripMenuItem1";
        wordsToolStripMenuItem1.Size = new Size(126, 22);
        wordsToolStripMenuItem1.Text = "Words";
        wordsToolStripMenuItem1.Click += wordsToolStripMenuItem1_Click;
        // 
        // setToolStripMenuItem
        // 
        setToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { lineThresholdToolStripMenuItem, segmentThresholdToolStripMenuItem, wordThresholdToolStripMenuItem });
        setToolStripMenuItem.Name = "setToolStripMenuItem";
        setToolStripMenuItem.Size = new Size(124, 22);
        setToolStripMenuItem.Text = "Set";
        // 
        // lineThresholdToolStripMenuItem
        // 
        lineThresholdToolStripMenuItem.Name = "lineThresholdToolStripMenuItem";
        lineThresholdToolStripMenuItem.Size = new Size(177, 22);
        lineThresholdToolStripMenuItem.Text = "Line Threshold";
        lineThresholdToolStripMenuItem.Click += lineThresholdToolStripMenuItem_Click;
        // 
        // segmentThresholdToolStripMenuItem
        // 
        segmentThresholdToolStripMenuItem.Name = "segmentThresholdToolStripMenuItem";
        segmentThresholdToolStripMenuItem.Size = new Size(177, 22);
        segmentThresholdToolStripMenuItem.Text = "Segment Threshold";
        segmentThresholdToolStripMenuItem.Click += segmentThresholdToolStripMenuItem_Click;
        // 
        // wordThresholdToolStripMenuItem
        // 
        wordThresholdToolStripMenuItem.Name = "wordThresholdToolStripMenuItem";
        wordThresholdToolStripMenuItem.Size = new Size(177, 22);
        wordThresholdToolStripMenuItem.Text = "Word Threshold";
        wordThresholdToolStripMenuItem.Click += wordThresholdToolStripMenuItem_Click;
        // 
        // tspSep5
        // 
        tspSep5.Name = "tspSep5";
        tspSep5.Size = new Size(6, 28);
        // 
        // btnPrint
        // 
        btnPrint.DisplayStyle = ToolStripItemDisplayStyle.Image;
        btnPrint.Image = (Image)resources.GetObject("btnPrint.Image");
        btnPrint.ImageTransparentColor = Color.Magenta;
        btnPrint.Name = "btnPrint";
        btnPrint.Size = new Size(23, 25);
        btnPrint.ToolTipText = "Print Document";
        btnPrint.Click += btnPrint_Click;
        // 
        // tspSep6
        // 
        tspSep6.Name = "tspSep6";
        tspSep6.Size = new Size(6, 28);
        // 
        // lblMessage
        // 
        lblMessage.Dock = DockStyle.Fill;
        lblMessage.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
        lblMessage.ForeColor = SystemColors.ControlText;
        lblMessage.Location = new Point(0, 28);
        lblMessage.Name = "lblMessage";
        lblMessage.Size = new Size(1128, 567);
        lblMessage.TabIndex = 3;
        lblMessage.TextAlign = ContentAlignment.MiddleCenter;
        // 
        // viewer
        // 
        viewer.Dock = DockStyle.Fill;
        viewer.Location = new Point(0, 28);
        viewer.Name = "viewer";
        viewer.Size = new Size(1128, 567);
        viewer.TabIndex = 0;
        // 
        // PdfViewer
        // 
        AutoScaleDimensions = new SizeF(6F, 13F);
        AutoScaleMode = AutoScaleMode.Font;
        Controls.Add(lblMessage);
        Controls.Add(viewer);
        Controls.Add(tspMain);
        Name = "PdfViewer";
        Size = new Size(1128, 595);
        tspMain.ResumeLayout(false);
        tspMain.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }

    #endregion
}
