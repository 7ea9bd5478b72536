/*
 * Runs a modal WPF wizard in which a user checks and corrects landmark values read from a PDF for
 * one of the document types the connector detected. Each landmark is a row of a DataTable. A
 * LandmarkPanel pairs each row with a label, an editable text box and a warning icon, and the
 * panels are laid out beside a PDF viewer. Clicking a label or focusing a text box highlights that
 * landmark's area on the page and makes its panel the active one. A text selection in the viewer
 * then rewrites the active row's value and search rectangle. Save writes the changed values into
 * the loaded document type and strips the table down to its value columns before Show returns it.
 */
using RaltaRix;
using RaltaRix.Diagnostics;
using PdfiumViewer;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Drawing.Color;
using Panel = System.Windows.Controls.Panel;
using Point = System.Drawing.Point;
using PointF = System.Drawing.PointF;
using Rectangle = System.Drawing.Rectangle;
using Screen = System.Windows.Forms.Screen;

namespace RaltaRix.Pdf.PdfConnector.UI
{
    public partial class ReconcilePdf : Window, IDisposable
    {
        /// <summary>
        /// Matches a string made only of whitespace and NUL characters, including the empty string,
        /// so such a value counts as missing and gets a warning.
        /// </summary>
        const string NULLCHAR_EMPTY_WHITESPACE_REGEX = "^[\\s\\x00]*$";
        const string CLASS_NAME = "ReconcilePdf";

        /// <summary>
        /// The panel that a later text selection in the viewer applies to; it stays null until a
        /// label, warning icon or text box picks one, and it is reset whenever the document type
        /// changes.
        /// </summary>
        LandmarkPanel mActivePanel;
        DocumentType mLoadedDocumentType;
        /// <summary>
        /// Landmark rows of the loaded type, read by column index: 0 name, 1 original value, 2
        /// modified value, 3 one-based page, 4 to 7 left/right/top/bottom, 8 to 11
        /// SearchX/SearchWidth/SearchY/SearchHeight, 12 value alignment, 13 isModified flag. It
        /// stays null when nothing was detected or the dialog was cancelled.
        /// </summary>
        DataTable mTable;
        /// <summary>
        /// Keyed by the site name shown in the combo box, so detected types must have distinct site
        /// names or Dictionary.Add throws in the constructor.
        /// </summary>
        Dictionary<string, DocumentType> mNameDocumentTypeDict;
        PdfConnector mConnector;

        public ReconcilePdf(PdfConnector connector) : this(connector, 1)
        {
        }

        public ReconcilePdf(PdfConnector connector, double zoomFactor)
        {
            InitializeComponent();

            mConnector = connector;
            mNameDocumentTypeDict = new Dictionary<string, DocumentType>();

            // With no detected types the viewer still loads the PDF, but mTable stays null, so the
            // landmark list stays empty and Save closes without a result.
            if (connector.DetectedDocumentTypes.Length > 0)
            {
                mLoadedDocumentType = connector.DetectedDocumentTypes[0];
                mConnector.LoadDocumentType(mLoadedDocumentType, false);
                mTable = mLoadedDocumentType.GetLandmarkDataTable();

                foreach (var documentType in connector.DetectedDocumentTypes)
                {
                    mNameDocumentTypeDict.Add(documentType.Site.Name, documentType);
                }
            }

            cbxDocumentType.ItemsSource = mNameDocumentTypeDict.Keys;
            cbxDocumentType.SelectedIndex = 0;
            txtDocumentType.Text = cbxDocumentType.SelectedItem?.ToString() ?? string.Empty;

            // The handler is attached only after SelectedIndex is set, so the initial selection
            // does not reload the document type a second time.
            cbxDocumentType.SelectionChanged += Cbx_OnSelectionChanged;
            cbxDocumentType.FontWeight = FontWeights.SemiBold;
            lblDocTypeName.Content = cbxDocumentType.Text;

            var windowInteropHelper = new WindowInteropHelper(this);
            var screen = Screen.FromHandle(windowInteropHelper.Handle);

            // The window grows to at least 70% of the screen's width and height but never shrinks
            // below its designed size.
            Width = Math.Max(screen.Bounds.Width * 0.7, Width);
            Height = Math.Max(screen.Bounds.Height * 0.7, Height);
            viewer.ZoomMode = PdfViewerZoomMode.FitWidth;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            Title = "Reconciliation PDF Wizard";

            viewer.ToggleExtendedToolbar(true);
            viewer.Document = PdfDocument.Load(connector.FileName);
            viewer.Renderer.HasFormFields = connector.HasFormFields;
            viewer.Renderer.UseOptomizedRendering = true;

            // Text selection is wired up only when there is a table, because Viewer_TextSelected
            // writes into the rows of that table.
            if (mTable == null) // No document type was detected
                return;

            viewer.Renderer.TextSelected += Viewer_TextSelected;
            viewer.Renderer.Zoom = zoomFactor;
        }

        /// <summary>
        /// Releases the loaded PDF document and the hosting control for the viewer; Show calls this
        /// through its using block once the dialog closes.
        /// </summary>
        public void Dispose()
        {
            viewer?.Document?.Dispose();
            wfhViewer.Dispose();
        }

        public static DataTable Show(PdfConnector connector)
        {
            return Show(connector, 1.0, out _);
        }

        /// <summary>
        /// Runs the dialog on its own STA thread, as WPF windows need, and blocks the caller with
        /// Join until the window closes. The lambda writes the result through captured locals,
        /// which are safe to read after Join. The zoom is reported even on cancel, so a caller can
        /// carry it into the next call; the table is returned only when DialogResult is true.
        /// </summary>
        public static DataTable Show(PdfConnector connector, double zoomFactorIn, out double zoomFactorOut)
        {
            DataTable resultTable = null;
            double finalZoom = 1;

            var thread = new Thread(() =>
            {
                using (ReconcilePdf window = new ReconcilePdf(connector, zoomFactorIn))
                {
                    if (window.ShowDialog() == true)
                    {
                        resultTable = window.mTable;
                    }
                    finalZoom = window.viewer.Renderer.Zoom;
                }
            })
            {
                Name = "ReconciliationPdfDialog"
            };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            zoomFactorOut = finalZoom;
            return resultTable;
        }

        /// <summary>
        /// Rebuilds the landmark panels from mTable in reading order and optionally focuses the
        /// first text box. It is called when the window loads and after each document type change.
        /// </summary>
        void UpdateDocumentType(bool highlightFirst)
        {
            // Ensure that there are landmarks on the current document type.
            if (mTable == null || mTable.Rows.Count == 0)
            {
                InvalidateVisual();
                return;
            }

            var landmarks = new List<LandmarkPanel>(mTable.Rows.Count);
            var sortedPanels = new List<LandmarkPanel>(mTable.Rows.Count);
            foreach (DataRow row in mTable.Rows)
            {
                string landmarkName = row[0] as string;
                string originalLandmarkValue = row[1] as string;
                if (string.IsNullOrEmpty(originalLandmarkValue))
                    originalLandmarkValue = string.Empty;

                string modifiedLandmarkValue = row[2] as string;
                if (string.IsNullOrEmpty(modifiedLandmarkValue))
                    modifiedLandmarkValue = string.Empty;

                // Column 13 decides whether the text box starts with the edited value (column 2)
                // or the extracted one (column 1).
                bool isModified = (bool)row[13];
                string textBoxValue = isModified ? modifiedLandmarkValue : originalLandmarkValue;
                var landmarkPanel = new LandmarkPanel(Resources, landmarkName, textBoxValue, row);
                landmarkPanel.SetWarning(IsWarningNeeded(originalLandmarkValue, modifiedLandmarkValue, isModified));
                landmarkPanel.Label.MouseUp += OnMouseUp_HighlightLandmark;
                landmarkPanel.Label.MouseLeave += OnMouseLeave_ClearHighlights;
                landmarkPanel.TextBoxExtended.TextBox.LostFocus += TextBox_OnLostFocus;
                landmarkPanel.TextBoxExtended.TextBox.GotFocus += TextBox_OnGotFocus;
                landmarkPanel.TextBoxExtended.TextBox.TextChanged += TextBox_TextChanged;
                landmarkPanel.WarningImage.MouseUp += OnWarningSelected;
                landmarkPanel.WarningImage.MouseLeave += OnMouseLeave_ClearHighlights;
                landmarkPanel.Focusable = false; // Don't allow tabbing to the panel because the textbox should take focus
                landmarks.Add(landmarkPanel);
            }

            // Insertion sort: the first panel seeds the sorted list, then the remaining panels are
            // taken from last to first and inserted before the first sorted panel they precede. If
            // none follows them, they go at the end.
            sortedPanels.Add(landmarks[0]);
            landmarks.RemoveAt(0);

            for (int i = landmarks.Count - 1; i >= 0; i--)
            {
                LandmarkPanel panel = landmarks[i];
                int position = -1;

                for (int j = 0; j < sortedPanels.Count; j++)
                {
                    LandmarkPanel sortedPanel = sortedPanels[j];

                    // Sort key: page ascending, then larger Top first (higher on the page, since
                    // Top is kept above Bottom), then Left ascending, then SearchY and finally
                    // SearchX ascending. Each "<=" or ">=" test after a strict one only lets equal
                    // values fall through to the next key.
                    if (panel.Landmark.PageNumber < sortedPanel.Landmark.PageNumber)
                    {
                        position = j;
                        break;
                    }

                    if (panel.Landmark.PageNumber <= sortedPanel.Landmark.PageNumber)
                    {
                        if (panel.Landmark.Top > sortedPanel.Landmark.Top)
                        {
                            position = j;
                            break;
                        }

                        if (panel.Landmark.Top >= sortedPanel.Landmark.Top)
                        {
                            if (panel.Landmark.Left < sortedPanel.Landmark.Left)
                            {
                                position = j;
                                break;
                            }

                            if (panel.Landmark.Left <= sortedPanel.Landmark.Left)
                            {
                                if (panel.Landmark.SearchY < sortedPanel.Landmark.SearchY)
                                {
                                    position = j;
                                    break;
                                }

                                if (panel.Landmark.SearchY <= sortedPanel.Landmark.SearchY &&
                                    panel.Landmark.SearchX < sortedPanel.Landmark.SearchX)
                                {
                                    position = j;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (position == -1)
                {
                    sortedPanels.Add(panel);
                }
                else
                {
                    sortedPanels.Insert(position, panel);
                }
            }

            SpFieldsDocTypePanel.Children.Clear();
            // Panels get consecutive tab indexes in sorted order starting at 3, so Tab moves down
            // the sorted landmark list.
            int tabIndex = 3;
            foreach (var panel in sortedPanels)
            {
                SpFieldsDocTypePanel.Children.Add(panel);
                panel.TextBoxExtended.TabIndex = tabIndex++;
            }

            if (highlightFirst)
            {
                // Deferred through the dispatcher so focus is set after the newly added panels are
                // in the visual tree; focusing the box also triggers TextBox_OnGotFocus, which
                // highlights its value area.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    var textBox = sortedPanels[0].TextBoxExtended.TextBox;
                    FocusManager.SetFocusedElement(this, textBox);
                    Keyboard.Focus(textBox);
                }));
            }

            InvalidateVisual();
        }

        /// <summary>
        /// Recomputes the warning state of a panel after its row's value or modified flag changed.
        /// </summary>
        void UpdateLandmarkValues(LandmarkPanel panel)
        {
            DataRow row = panel.DataRow;

            string originalLandmarkValue = row[1] as string;
            if (string.IsNullOrEmpty(originalLandmarkValue))
                originalLandmarkValue = string.Empty;

            string modifiedLandmarkValue = row[2] as string;
            if (string.IsNullOrEmpty(modifiedLandmarkValue))
                modifiedLandmarkValue = string.Empty;

            bool isModified = (bool)row[13];
            panel.SetWarning(IsWarningNeeded(originalLandmarkValue, modifiedLandmarkValue, isModified));
        }

        /// <summary>
        /// Tests only the value the user currently sees: the modified text when the row is marked
        /// modified, otherwise the original text.
        /// </summary>
        bool IsWarningNeeded(string originalText, string modifiedText, bool isModified)
        {
            return isModified
                ? Regex.IsMatch(modifiedText, NULLCHAR_EMPTY_WHITESPACE_REGEX)
                : Regex.IsMatch(originalText, NULLCHAR_EMPTY_WHITESPACE_REGEX);
        }

        /// <summary>
        /// Takes a one-based page and converts it to the renderer's zero-based index, then draws a
        /// half-transparent (alpha 127) highlight from (left, top) to (right, bottom).
        /// </summary>
        void AddHighlight(int page, float left, float right, float top, float bottom)
        {
            viewer.Renderer.SetHighlight(page - 1, new PointF(left, top), new PointF(right, bottom), Color.FromArgb(127, 241, 251, 130), Color.FromArgb(127, 241, 251, 130), false);
        }

        void ClearHighlight()
        {
            viewer.Renderer.ClearHighlights();
        }

        /// <summary>
        /// Applies a text selection made in the viewer to the active panel: it extracts the text
        /// under the selection as the new value and stores the selection as the landmark's search
        /// rectangle relative to its value start.
        /// </summary>
        void Viewer_TextSelected(object sender, TextSelectedEventArgs args)
        {
            if (mActivePanel == null)
                return;

            DataRow dataRow = mActivePanel.DataRow;
            int originalLeft = Convert.ToInt32(dataRow[4]);
            int originalTop = Convert.ToInt32(dataRow[6]);
            int originalRight = Convert.ToInt32(dataRow[5]);
            int originalBottom = Convert.ToInt32(dataRow[7]);

            // check to see if selection was cancelled outside with a mouse click
            if (args.Right.Equals(args.Left))
            {
                ClearHighlight();
                return;
            }

            double left = args.Left;
            double right = args.Right;
            double top = args.Top;
            double bottom = args.Bottom;

            // Normalises the rectangle so that left is below right and top is above bottom,
            // whichever direction the user dragged.
            if (args.Right < args.Left)
            {
                left = args.Right;
                right = args.Left;
            }

            if (args.Bottom > args.Top)
            {
                top = args.Bottom;
                bottom = args.Top;
            }

            string originalLandmarkValue = dataRow[1] as string;
            if (string.IsNullOrEmpty(originalLandmarkValue))
                originalLandmarkValue = string.Empty;

            // Column 3 holds a one-based page, so one is subtracted for the connector's page
            // index. The row is marked modified only when the extracted text differs from the
            // original.
            dataRow[2] = mConnector.GetTextInArea(Convert.ToInt32(dataRow[3]) - 1, left, right, top, bottom);
            dataRow[13] = dataRow[2].ToString() != originalLandmarkValue;
            // Setting the text fires TextBox_TextChanged, which writes the same text back into
            // columns 2 and 13 and refreshes the warning.
            mActivePanel.TextBoxExtended.TextBox.Text = dataRow[2].ToString();

            Landmark lm = mActivePanel.Landmark;

            // The search offsets are measured from the value start: SearchX grows rightward, and
            // SearchY grows downward from the start to the selection's top. Example: a start at
            // (100, 500) and a selection with left 120, top 480, right 200 and bottom 460 give
            // SearchX 20, SearchY 20, SearchWidth 80 and SearchHeight 20.
            lm.GetValueStart(out var searchX, out var searchY);
            lm.SearchX = (int)(left - searchX);
            lm.SearchY = (int)(searchY - top);
            lm.SearchWidth = (int)(right - left);
            lm.SearchHeight = (int)(top - bottom);

            Position pos = lm.GetValueRect(true);

            // The new search rectangle is copied into columns 8 to 11 so that a later rebuild of
            // the panels from the table sees it.
            dataRow[8] = lm.SearchX;
            dataRow[9] = lm.SearchWidth;
            dataRow[10] = lm.SearchY;
            dataRow[11] = lm.SearchHeight;

            UpdateLandmarkValues(mActivePanel);
            ClearHighlight();
            viewer.Renderer.ClearSelectionRect();
            // The highlight is redrawn from the value rectangle that the landmark computes from
            // its new search offsets, rather than from the raw selection.
            AddHighlight(lm.PageNumber, (int)pos.Left, (int)pos.Right, (int)pos.Top, (int)pos.Bottom);
        }

        /// <summary>
        /// Switches to the chosen document type. If the connector refuses to load it, the previous
        /// type, its table and the label stay in place. On success the panels are rebuilt without
        /// moving focus.
        /// </summary>
        void Cbx_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string name = e.AddedItems[0] as string;
            if (string.IsNullOrEmpty(name))
                return;

            DocumentType documentType = mNameDocumentTypeDict[name];
            if (documentType == null)
                return;

            if (!mConnector.LoadDocumentType(documentType, false))
                return;

            lblDocTypeName.Content = name;
            mLoadedDocumentType = documentType;
            mTable = mLoadedDocumentType.GetLandmarkDataTable();
            mActivePanel = null;
            UpdateDocumentType(highlightFirst: false);
        }

        /// <summary>
        /// Clearing mTable makes sure no table can be handed back after a cancel.
        /// </summary>
        void BtnCancel_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            DialogResult = false;
            mTable = null;
            Close();
        }

        /// <summary>
        /// Commits the edits. Each modified row copies its value into the first entry of
        /// AllValuesList whose site name matches, and each unmodified row gets its original value
        /// copied into column 2. Columns 12 down to 3 are then removed, in descending order so the
        /// indexes still to be removed stay valid. That leaves name, original value, modified value
        /// and the modified flag, which moves from index 13 to 3.
        /// </summary>
        void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            const string method = "ReconcilePdf.BtnSave_Click";
            if (mTable == null)
            {
                DialogResult = false;
                Close();
                return;
            }

            // update modified fields
            foreach (DataRow row in mTable.Rows)
            {
                string landmarkName = row[0] as string; 
                bool isModified = (bool)row[13];
                Diagnostic.TraceVerbose(TraceCategory.PDF, $"{CLASS_NAME}.{method}: {landmarkName} has{(isModified ? "" : " not")} been modified");

                if (isModified) 
                {
                    foreach (DocumentTypeValue allValues in mLoadedDocumentType.AllValuesList) //search for values.site.name
                    {
                        if (allValues.Site.Name == landmarkName)
                        {
                            //store value
                            allValues.ModifiedValue = row[2] as string;
                            break;
                        }
                    }
                }
                else
                {
                    row[2] = row[1];
                }
            }
            for (int i = 12; i >= 3; i--)
            {
                mTable.Columns.RemoveAt(i);
            }

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Lets Enter on the Save button commit in the same way as a click.
        /// </summary>
        private void BtnSave_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                BtnSave_Click(sender, new RoutedEventArgs());
            }
        }

        /// <summary>
        /// Walks the parent chain TextBox → Border → TextBoxExtended → LandmarkPanel and ignores
        /// any text box not nested that way. It puts the caret at the end, bolds the label and
        /// highlights the value area.
        /// </summary>
        void TextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            if (!(textBox.Parent is Border border))
                return;

            if (!(border.Parent is TextBoxExtended textBoxExtended))
                return;

            if (!(textBoxExtended.Parent is LandmarkPanel landmarkPanel))
                return;

            textBox.CaretIndex = textBox.Text.Length;
            landmarkPanel.Label.FontWeight = FontWeights.Bold;

            UpdateLandmarkPanel(landmarkPanel, HighlightSource.Value);
        }

        /// <summary>
        /// Reverts the bold label set on focus, using the same parent chain.
        /// </summary>
        void TextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            if (!(textBox.Parent is Border border))
                return;

            if (!(border.Parent is TextBoxExtended textBoxExtended))
                return;

            if (!(textBoxExtended.Parent is LandmarkPanel landmarkPanel))
                return;

            landmarkPanel.Label.FontWeight = FontWeights.SemiBold;
        }

        /// <summary>
        /// Keeps the row in step with typing: column 2 takes the text and column 13 is set whenever
        /// it differs from the original, with null or empty originals compared as "". Typing the
        /// original text back therefore clears the modified flag.
        /// </summary>
        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(sender is TextBox textBox))
                return;

            if (!(textBox.Parent is Border border))
                return;

            if (!(border.Parent is TextBoxExtended textBoxExtended))
                return;

            if (!(textBoxExtended.Parent is LandmarkPanel landmarkPanel))
                return;

            string newText = textBox.Text;
            DataRow row = landmarkPanel.DataRow;
            string originalLandmarkValue = row[1] as string;
            if (string.IsNullOrEmpty(originalLandmarkValue))
                originalLandmarkValue = string.Empty;
            row[2] = newText;
            row[13] = !string.Equals(newText, originalLandmarkValue); // Mark isModified

            UpdateLandmarkValues(landmarkPanel);
        }

        /// <summary>
        /// A click on the warning icon highlights the landmark area rather than the value, through
        /// the icon → horizontal panel → LandmarkPanel chain.
        /// </summary>
        void OnWarningSelected(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Image img))
                return;

            if (!(img.Parent is Panel panel))
                return;

            if (!(panel.Parent is LandmarkPanel landmarkPanel))
                return;

            UpdateLandmarkPanel(landmarkPanel, HighlightSource.Landmark);
        }

        /// <summary>
        /// Highlights stay while a text box has focus, so moving the mouse off a label does not
        /// erase the highlight for the value being edited.
        /// </summary>
        void OnMouseLeave_ClearHighlights(object sender, MouseEventArgs e)
        {
            if (FocusManager.GetFocusedElement(this) is TextBox)
                return;

            ClearHighlight();
        }

        /// <summary>
        /// A click on a landmark label highlights the landmark area itself and makes that panel
        /// active.
        /// </summary>
        void OnMouseUp_HighlightLandmark(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is Label label))
                return;

            if (!(label.Parent is Panel panel))
                return;

            if (!(panel.Parent is LandmarkPanel landmarkPanel))
                return;

            UpdateLandmarkPanel(landmarkPanel, HighlightSource.Landmark);
        }

        /// <summary>
        /// Turns on the viewer's select mode, clears old highlights and highlights either the
        /// landmark area or its value area, scrolling the page only when that area is not already
        /// visible. The panel becomes active in every case except an unknown source, so a later
        /// text selection applies to it.
        /// </summary>
        void UpdateLandmarkPanel(LandmarkPanel panel, HighlightSource highlightSource)
        {
            viewer.Renderer.SelectMode = true;
            ClearHighlight();

            // Offsets added to the scroll target so the area does not sit under the scroll bars;
            // the negative value shifts the target left.
            const int HorzScrollBarHeight = 50;
            const int VertScrollBarWidth = -50;

            Landmark lm = panel.Landmark;
            // A landmark on page 0 or with an all-zero rectangle has no area to show, so it
            // becomes active without a highlight; a text selection can still give it a value.
            if (lm.PageNumber == 0 || //we want to simply skip landmarks that aren't bounded
                (lm.Left == 0 && lm.Right == 0 && lm.Top == 0 && lm.Bottom == 0))
            {
                mActivePanel = panel;
                return;
            }

            int left, top, right, bottom;

            switch (highlightSource)
            {
                case HighlightSource.Landmark:
                {
                    left = (int)lm.Left;
                    top = (int)lm.Top;
                    right = (int)lm.Right;
                    bottom = (int)lm.Bottom;

                    // Renderer calls take a zero-based page, while Landmark.PageNumber is
                    // one-based.
                    if (!viewer.Renderer.IsAreaVisible(lm.PageNumber - 1, left, top, right, bottom))
                        viewer.Renderer.PositionToPage(lm.PageNumber - 1, top + HorzScrollBarHeight, left + VertScrollBarWidth);

                    break;
                }
                case HighlightSource.Value:
                {
                    Position posValue = lm.GetValueRect(true);
                    left = (int)posValue.Left;
                    top = (int)posValue.Top;
                    right = (int)posValue.Right;
                    bottom = (int)posValue.Bottom;

                    // When a warning is shown, no scrolling is attempted for the value area; only
                    // the highlight is drawn.
                    if (!panel.IsWarningVisible) // Prioritize the landmark over the value region if there's a warning
                    {
                        var landmarkRect = new PdfRenderer.RECT
                        {
                            Left = (int)lm.Left,
                            Top = (int)lm.Top,
                            Right = (int)lm.Right,
                            Bottom = (int)lm.Bottom
                        };

                        var valueRect = new PdfRenderer.RECT
                        {
                            Left = (int)posValue.Left,
                            Top = (int)posValue.Top,
                            Right = (int)posValue.Right,
                            Bottom = (int)posValue.Bottom
                        };

                        // First tries to bring both the landmark and its value area into view
                        // together. If that fails, it falls back to the value rectangle's own
                        // coordinates, held in left and top here.
                        if (!viewer.Renderer.PositionToAreasIfNotVisible(lm.PageNumber - 1, new[] { landmarkRect, valueRect }))
                        {
                            // Default to landmark location if one of them is not visible
                            if (!viewer.Renderer.IsAreaVisible(lm.PageNumber - 1, left, top, right, bottom))
                                viewer.Renderer.PositionToPage(lm.PageNumber - 1, top + HorzScrollBarHeight, left + VertScrollBarWidth);
                        }
                    }

                    break;
                }
                default:
                    return;
            }

            AddHighlight(lm.PageNumber, left, right, top, bottom);
            mActivePanel = panel;
        }


        /// <summary>
        /// The panels are built only once the window has loaded, so the first text box can take
        /// focus.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateDocumentType(highlightFirst: true);
        }

        class DialogResultInfo
        {
            public DataTable ResultTable { get; set; }
            public double ZoomFactorOut { get; set; }
        }

        /// <summary>
        /// One landmark row shown as a horizontal label plus warning icon over an editable text
        /// box. It keeps the DataRow it edits and a Landmark built from that row's page, rectangle,
        /// search rectangle and alignment columns.
        /// </summary>
        class LandmarkPanel : StackPanel
        {
            public DataRow DataRow { get; }
            public Landmark Landmark { get; }
            public TextBoxExtended TextBoxExtended { get; }
            public Label Label { get; }
            public Image WarningImage { get; }
            /// <summary>
            /// The warning counts as visible exactly when SetWarning has assigned an icon image.
            /// </summary>
            public bool IsWarningVisible => WarningImage.Source != null;

            public LandmarkPanel(ResourceDictionary resources, string labelText, string textBoxText, DataRow dataRow)
            {
                DataRow = dataRow;
                TextBoxExtended = new TextBoxExtended();
                TextBoxExtended.TextBox.Text = textBoxText;
                TextBoxExtended.TextBox.Foreground = Brushes.Black;
                Landmark = new Landmark
                {
                    FriendlyName = DataRow[0].ToString(),
                    PageNumber = Convert.ToInt32(DataRow[3]),
                    Left = Convert.ToInt32(DataRow[4]),
                    Right = Convert.ToInt32(DataRow[5]),
                    Top = Convert.ToInt32(DataRow[6]),
                    Bottom = Convert.ToInt32(DataRow[7]),
                    SearchX = Convert.ToInt32(DataRow[8]),
                    SearchWidth = Convert.ToInt32(DataRow[9]),
                    SearchY = Convert.ToInt32(DataRow[10]),
                    SearchHeight = Convert.ToInt32(DataRow[11]),
                    ValueAlignment = (LandmarkValueAlignment)Convert.ToInt32(DataRow[12])
                };

                Label = new Label
                {
                    Content = labelText,
                    FontWeight = FontWeights.SemiBold,
                    Foreground = Brushes.Black
                };

                // The label takes a style from the window resources only when that key resolves to
                // a Style; otherwise it keeps the settings above.
                if (resources["TorrovioLandmarkLabel"] is Style labelStyle)
                    Label.Style = labelStyle;

                WarningImage = new Image
                {
                    Margin = new Thickness(3, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Center,
                    Width = 16,
                    Height = 16,
                };

                WarningImage.ToolTip = "Value is null or whitespace.";

                var labelPanel = new StackPanel
                {
                    Margin = Margin = new Thickness(0, 1, 0, 1),
                    Orientation = Orientation.Horizontal,
                };

                labelPanel.Children.Add(Label);
                labelPanel.Children.Add(WarningImage);

                Children.Add(labelPanel);
                Children.Add(TextBoxExtended);
            }

            /// <summary>
            /// Shows or hides the warning by setting or clearing the icon image, and turns the
            /// label and text red or back to black.
            /// </summary>
            public void SetWarning(bool needsWarning)
            {
                if (needsWarning)
                {
                    var warningImage = new BitmapImage();
                    using (Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/Torrovio.Product;component//159_RaltaRixPdfPdfConnector/src/UI/Images/WarningIcon.png"))?.Stream)
                    {
                        warningImage.BeginInit();
                        // OnLoad decodes the image fully during EndInit, so the resource stream
                        // can be disposed when the using block ends.
                        warningImage.CacheOption = BitmapCacheOption.OnLoad;
                        warningImage.StreamSource = stream;
                        warningImage.EndInit();
                    }

                    WarningImage.Source = warningImage;
                    Label.Foreground = Brushes.Red;
                    TextBoxExtended.TextBox.Foreground = Brushes.Red;
                }
                else
                {
                    WarningImage.Source = null;
                    Label.Foreground = Brushes.Black;
                    TextBoxExtended.TextBox.Foreground = Brushes.Black;
                }
            }
        }

        /// <summary>
        /// Selects which area UpdateLandmarkPanel highlights: Landmark is used for label and
        /// warning clicks, Value for text box focus.
        /// </summary>
        enum HighlightSource
        {
            Landmark,
            Value,
        }
    }
}
