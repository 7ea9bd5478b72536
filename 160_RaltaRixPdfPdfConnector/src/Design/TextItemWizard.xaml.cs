/*
 * Drives a WPF side panel that builds or edits one of three kinds of item against a loaded PDF: a
 * text identifier, a landmark with a fixed or floating value area, or a table landmark. Each
 * Create or Edit entry point resets the controls, sets the mode flag and works on a private copy
 * of the item. Rectangles the user draws on the page come back through callbacks registered with
 * the editor form; they run segment searches on the connector and write position, occurrence and
 * names into the copy. Validate methods parse the text boxes into the copy and report problems
 * through the boxes' error messages. Save copies the result into the edited item and raises a
 * completion event. InitializeReferences must run before any other public method, because almost
 * every path uses the connector and the editor form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using RaltaRix.OCR;

using PdfiumViewer;

namespace RaltaRix.Pdf.PdfConnector.Design
{
    public partial class TextItemWizard : DockPanel
    {
        #region Members

        /// <summary>
        /// Shared error texts, shown in the ErrorMsg of whichever input failed to parse or fell
        /// outside the page.
        /// </summary>
        private const string INVALID_VALUE_MESSAGE = "Invalid value.";

        private const string OUT_OF_BOUNDS_MESSAGE = "Out of bounds.";

        private const string WITHIN_PAGE = "Must be within the Pdf page.";

        /// <summary>
        /// Source of pages, tables and text segment searches. It is set by InitializeReferences and
        /// is not null-checked afterwards.
        /// </summary>
        private PdfConnector mConnector;

        /// <summary>
        /// Host form that owns the page view. Highlights, text-selection mode, scrolling and the
        /// name and duplicate checks all go through it.
        /// </summary>
        private DocumentTypeEditorForm mEditorForm;

        /// <summary>
        /// Landmark passed to EditLandmark or EditTable, or null when creating. It changes only on
        /// save, through CopyTo, so discarding leaves it as it was.
        /// </summary>
        private Landmark mReferenceToEditingLandmark;

        /// <summary>
        /// Working copy that every control writes into. cBoxValueType can replace it with a copy of
        /// another subtype; SaveChanges detects that by comparing its runtime type with the edited
        /// landmark's.
        /// </summary>
        private Landmark mSynchronizationLandmark;

        /// <summary>
        /// Identifier that corresponds to the edited landmark reference; null when a new identifier
        /// is being created.
        /// </summary>
        private TextIdentifier mReferenceToEditingTextIdentifier;

        /// <summary>
        /// Working copy of the identifier. It is non-null only in identifier mode.
        /// </summary>
        private TextIdentifier mSynchronizationTextIdentifier;

        /// <summary>
        /// List entry of the item being edited, handed back in the completion event args; null for
        /// new items.
        /// </summary>
        private ListBoxItem mListItem;

        /// <summary>
        /// Header row used the last time column names were filled from the table.
        /// FillInColumnHeaders uses it to tell names it filled in earlier from names the user
        /// typed. It starts at 0, which is read as the first row.
        /// </summary>
        private int mLastHeaderRowNumber;

        /// <summary>
        /// Together with the three flags below, this gates the LostFocus and selection-change
        /// handlers. A section is revalidated on focus loss only after a selection, a populate or
        /// an explicit validation has filled it. ResetWizard clears all four flags.
        /// </summary>
        private bool mSearchTextValidated = false;

        private bool mPageContextValidated = false;

        private bool mFixedPositionValidated = false;

        private bool mFloatingPositionValidated = false;

        /// <summary>
        /// True in text identifier mode and false in landmark or table mode. It chooses which
        /// working copy, and which branch of each method, is used.
        /// </summary>
        private bool mIsIdentifier = false;

        #endregion

        #region Events

        /// <summary>
        /// Raised by SaveChanges with either the edited identifier or the new copy. The keep-open
        /// flag in the args tells whether the wizard restarts for another item right after
        /// listeners return.
        /// </summary>
        public event EventHandler<EditorCompleteArgs<TextIdentifier>> TextIdentifierEditCompleted;

        /// <summary>
        /// Raised by SaveChanges for landmarks and tables. After a value type change the args carry
        /// the new working object together with the list item, not the original landmark.
        /// </summary>
        public event EventHandler<EditorCompleteArgs<Landmark>> LandmarkEditCompleted;

        /// <summary>
        /// Raised by the discard button. Nothing in the edited item has been changed at that point.
        /// </summary>
        public event EventHandler ExitButtonClicked;

        #endregion

        #region Constructor

        /// <summary>
        /// Fills the enum-backed combo boxes once. Each combo is filled in enum value order, and
        /// other methods cast SelectedIndex straight to the enum, so an entry's position must stay
        /// equal to its enum value.
        /// </summary>
        public TextItemWizard()
        {
            this.InitializeComponent();

            this.cBoxValueOrientation.ItemsSource = Enum.GetValues(typeof(SearchOrientation));
            this.cBoxValueType.ItemsSource = Enum.GetValues(typeof(ValueType));
            this.cBoxOpticalMarkType.ItemsSource = Enum.GetValues(typeof(AbbyyOpticalMarkType));

            // Matching strategies are added as ComboBoxItem objects, not through ItemsSource, so
            // that SwitchWizardType can hide a single entry.
            foreach (string name in Enum.GetNames(typeof(MatchingStrategy)))
            {
                this.cBoxSearchTextMatchingStrategy.Items.Add(new ComboBoxItem { Content = name });
            }

            this.cBoxTableFill.ItemsSource = Enum.GetValues(typeof(PdfConnector.TableFill));

            // Alignment entries show the DescriptionAttribute text when the value has one and the
            // enum name otherwise.
            foreach (LandmarkValueAlignment alignment in Enum.GetValues(typeof(LandmarkValueAlignment)))
            {
                var info = alignment.GetType().GetMember(alignment.ToString());
                string attributeString = alignment.ToString();
                // The add sits in finally so the continue statements still add an entry. Without
                // it, a value lacking a description would be skipped, and every later entry would
                // sit one index lower than the value that the SelectedIndex cast expects.
                try
                {
                    if (info == null || info.Length == 0)
                    {
                        continue;
                    }

                    var attributes = info[0].GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), false);
                    if (attributes == null || attributes.Length == 0)
                    {
                        continue;
                    }

                    var attribute = attributes[0] as System.ComponentModel.DescriptionAttribute;
                    if (attribute != null)
                    {
                        attributeString = attribute.Description;
                    }
                }
                finally
                {
                    this.cBoxValueAlignment.Items.Add(new ComboBoxItem { Content = attributeString });
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Must be called once before any Create or Edit method. The wizard has no other way to
        /// reach the document or the host form.
        /// </summary>
        public void InitializeReferences(PdfConnector connector, DocumentTypeEditorForm editorForm)
        {
            this.mConnector = connector;
            this.mEditorForm = editorForm;
        }

        /// <summary>
        /// Click handler for the table outlines drawn by UpdateHighlights while table selection is
        /// on. It stores the clicked table number and sets the search box relative to the value
        /// start. It then creates one empty TableColumn per data table column, fills their names
        /// from the header row and enables the column editing controls.
        /// </summary>
        public void HighlightClicked(object sender, HighlightEventArgs e)
        {
            // Only table outlines carry a TableContainer tag, so other highlight clicks are
            // ignored. Clicks are also ignored when the working item is not a table landmark.
            if (!(e.Tag is TableContainer container))
            {
                return;
            }

            if (!(this.mSynchronizationLandmark is TableLandmark tableLandmark))
            {
                return;
            }

            // Offsets are measured from the landmark's value start, with y growing upward.
            // Example: a start of (100, 700) and a table at left 150, top 650, right 350, bottom
            // 600 give SearchX 50, SearchY 50, width 200 and height 50.
            this.mSynchronizationLandmark.GetValueStart(out float valueX, out float valueY);

            this.mSynchronizationLandmark.SearchX = (int)(e.Left - valueX);
            this.mSynchronizationLandmark.SearchY = (int)(valueY - e.Top);
            this.mSynchronizationLandmark.SearchWidth = (int)(e.Right - e.Left);
            this.mSynchronizationLandmark.SearchHeight = (int)(e.Top - e.Bottom);

            tableLandmark.TableNumber = container.TableNumber;

            // Page numbers in TableContainer are 1-based, hence the minus one when indexing Pages.
            DataTable dataTable = this.mConnector.Pages[container.PageNumber - 1].GetTable(container.TableNumber);

            this.cBoxColumnName.Items.Clear();

            // Earlier column settings are dropped: the columns array is rebuilt to the clicked
            // table's width, with fresh default columns.
            tableLandmark.Columns = new TableColumn[dataTable.Columns.Count];

            for (int k = 0; k < tableLandmark.Columns.Length; k++)
            {
                this.cBoxColumnName.Items.Add(dataTable.Columns[k].ColumnName);

                tableLandmark.Columns[k] = new TableColumn();
            }

            // Runs after the columns exist because it writes names into them. With replace headers
            // off, it takes the names from the first row of the table.
            this.FillInColumnHeaders(tableLandmark, dataTable);

            this.cBoxColumnName.SelectedIndex = 0;
            this.txtNewColumnName.Clear();
            // Shows the first column's name, matching the index selected just above.
            this.txtNewColumnName.Text = tableLandmark.Columns[0].Name;

            this.cBoxColumnName.IsEnabled = true;
            this.txtNewColumnName.IsEnabled = true;

            // Unchecking the toggle ends table selection mode; its Unchecked handler redraws the
            // highlights.
            this.btnTableSelect.IsChecked = false;
            this.fSelectorTable.IsEnabled = true;
            this.fSelectorTable.FilterEnabled = false;
            this.fSelectorTable.ResetOptions(true);
            this.chkReplaceHeaders.IsEnabled = true;
            this.chkSplitRows.IsEnabled = true;
        }

        /// <summary>
        /// Starts a new identifier: reset, fresh working copy, identifier layout, and then drawing
        /// mode, so the next rectangle the user draws becomes the search text.
        /// </summary>
        public void CreateTextIdentifier()
        {
            this.ResetWizard();

            this.mSynchronizationTextIdentifier = new TextIdentifier();
            this.mReferenceToEditingTextIdentifier = null;

            this.mIsIdentifier = true;
            this.mListItem = null;
            this.SwitchWizardType();

            this.btnSearchTextDraw.IsChecked = true;
        }

        /// <summary>
        /// Edits a copy made by the TextIdentifier copy constructor. The passed identifier changes
        /// only if the user saves.
        /// </summary>
        public void EditTextIdentifier(TextIdentifier identifier, ListBoxItem associatedListItem)
        {
            this.ResetWizard();

            this.mReferenceToEditingTextIdentifier = identifier;
            this.mSynchronizationTextIdentifier = new TextIdentifier(identifier);

            this.mIsIdentifier = true;
            this.mListItem = associatedListItem;
            this.SwitchWizardType();

            // Runs after SwitchWizardType so that labels and visibility already match the mode
            // when the values appear.
            this.PopulateWizard();
        }

        /// <summary>
        /// A new landmark always starts as a TextLandmark; the value type combo can later swap it
        /// for an OmrLandmark.
        /// </summary>
        public void CreateLandmark()
        {
            this.ResetWizard();

            this.mSynchronizationLandmark = new TextLandmark();
            this.mReferenceToEditingLandmark = null;

            this.mIsIdentifier = false;
            this.mListItem = null;
            this.SwitchWizardType();

            this.btnSearchTextDraw.IsChecked = true;
        }

        /// <summary>
        /// Handles text and optical mark landmarks; tables go through EditTable. The working copy
        /// is made with the matching subtype's copy constructor.
        /// </summary>
        public void EditLandmark(Landmark landmark, ListBoxItem associatedListItem)
        {
            this.ResetWizard();

            this.mListItem = associatedListItem;
            this.mReferenceToEditingLandmark = landmark;

            // Only the two subtypes listed here get a working copy.
            switch (this.mReferenceToEditingLandmark)
            {
                case TextLandmark textLandmark:
                    this.mSynchronizationLandmark = new TextLandmark(textLandmark);
                    break;
                case OmrLandmark omrLandmark:
                    this.mSynchronizationLandmark = new OmrLandmark(omrLandmark);
                    break;
            }

            this.mIsIdentifier = false;
            this.SwitchWizardType();

            this.PopulateWizard();
        }

        /// <summary>
        /// Starts a new table landmark and opens the table tab. The working copy must exist before
        /// SwitchWizardType runs, because that method checks for TableLandmark.
        /// </summary>
        public void CreateTable()
        {
            this.ResetWizard();

            this.mSynchronizationLandmark = new TableLandmark();
            this.mReferenceToEditingLandmark = null;

            this.mIsIdentifier = false;
            this.mListItem = null;
            this.SwitchWizardType();

            this.btnSearchTextDraw.IsChecked = true;
            this.tabSelectTable.IsSelected = true;
        }

        /// <summary>
        /// Same order as EditLandmark. The working copy is a TableLandmark copy, so
        /// SwitchWizardType shows the table tab.
        /// </summary>
        public void EditTable(TableLandmark landmark, ListBoxItem associatedListItem)
        {
            this.ResetWizard();

            this.mListItem = associatedListItem;
            this.mReferenceToEditingLandmark = landmark;
            this.mSynchronizationLandmark = new TableLandmark(landmark);

            this.mIsIdentifier = false;
            this.SwitchWizardType();

            this.PopulateWizard();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns every control and working field to its empty state. Each public entry point
        /// calls this first, so nothing from a previous item carries over.
        /// </summary>
        private void ResetWizard()
        {
            this.mSynchronizationTextIdentifier = null;
            this.mReferenceToEditingTextIdentifier = null;
            this.mSynchronizationLandmark = null;
            this.mReferenceToEditingLandmark = null;

            this.chkRedact.IsChecked = false;

            this.mSearchTextValidated = false;
            this.mPageContextValidated = false;
            this.mFixedPositionValidated = false;
            this.mFloatingPositionValidated = false;

            this.pnlDuplicateError.Visibility = Visibility.Collapsed;

            this.txtFriendlyName.Clear();

            this.txtSearchText.Clear();
            // Index 5 becomes the starting matching strategy for every item; the index is cast
            // straight to MatchingStrategy wherever it is read.
            this.cBoxSearchTextMatchingStrategy.SelectedIndex = 5;
            this.txtSearchTextOccurrence.Clear();
            this.lblMaxLandmarkOccurrence.Text = "0";

            this.chkPageContextToggle.IsChecked = false;

            this.txtPageContextText.Clear();
            this.txtPageContextPageNumber.Clear();
            this.txtPageContextTextOccurrence.Clear();
            this.lblMaxPageContextTextOccurrences.Text = "0";

            // These layout defaults suit a text landmark. SwitchWizardType then hides or shows
            // tabs for the actual mode.
            this.tabFixedPosition.Visibility = Visibility.Visible;

            this.chkFixedPositionAdvanced.IsChecked = false;
            this.cBoxValueAlignment.SelectedIndex = 0;
            this.txtFixedValueX.Clear();
            this.txtFixedValueY.Clear();
            this.txtValueWidth.Clear();
            this.txtValueHeight.Clear();

            this.cBoxValueType.SelectedIndex = 0;
            this.cBoxOpticalMarkType.SelectedIndex = 0;
            this.pnlOpticalMarkType.Visibility = Visibility.Collapsed;
            this.pnlVarLength.Visibility = Visibility.Visible;
            this.chkVarLength.IsChecked = false;
            this.txtVarLengthText.Clear();

            this.fSelectorValue.Visibility = Visibility.Visible;
            this.fSelectorValue.FilterEnabled = false;
            this.fSelectorValue.ResetOptions(true);

            this.tabFloatingPosition.Visibility = Visibility.Collapsed;

            this.posChoice.Reset();
            this.cBoxValueOrientation.SelectedIndex = 0;
            this.txtWhitespaceStart.Clear();
            this.txtWhitespaceEnd.Clear();
            this.txtWhitespaceBetweenLines.Clear();

            this.pnlInvalidTableError.Visibility = Visibility.Collapsed;
            this.tabSelectTable.Visibility = Visibility.Collapsed;
            this.chkCanSpan.IsChecked = false;
            this.cBoxTableFill.SelectedIndex = 0;
            this.txtEndText.Clear();
            this.chkTableAdvanced.IsChecked = false;
            this.cBoxColumnName.Items.Clear();
            this.cBoxColumnName.IsEnabled = false;
            this.txtNewColumnName.Clear();
            this.txtNewColumnName.IsEnabled = false;
            this.fSelectorTable.Visibility = Visibility.Visible;
            this.fSelectorTable.IsEnabled = false;
            this.fSelectorTable.FilterEnabled = false;
            this.fSelectorTable.ResetOptions(true);
            this.chkReplaceHeaders.IsChecked = false;
            this.chkReplaceHeaders.IsEnabled = false;
            // The header row starts at the first row and stays disabled until replace headers is
            // checked.
            this.txtHeaderRow.Text = "1";
            this.txtHeaderRow.IsEnabled = false;
            this.chkSplitRows.IsChecked = false;
            this.chkSplitRows.IsEnabled = false;

            this.tabFixedPosition.IsSelected = true;
            // The value tab stays hidden until the landmark is validated or an existing item is
            // populated.
            this.tabConValue.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Adjusts labels and visible sections for the mode. In landmark mode it must run after
        /// mSynchronizationLandmark is set, because the table layout is chosen from the working
        /// copy's runtime type.
        /// </summary>
        private void SwitchWizardType()
        {
            // The last matching strategy entry is shown only for identifiers, so landmarks cannot
            // pick it.
            System.Windows.Controls.ComboBoxItem comboBoxItem =
                this.cBoxSearchTextMatchingStrategy.Items[this.cBoxSearchTextMatchingStrategy.Items.Count - 1] as System.Windows.Controls.ComboBoxItem;
            if (comboBoxItem != null)
            {
                comboBoxItem.Visibility = this.mIsIdentifier ? Visibility.Visible : Visibility.Collapsed;
            }

            if (this.mIsIdentifier)
            {
                // Identifiers have no occurrence number and no page context, so those controls and
                // the validate button are hidden.
                this.pnlSearchTextOccurances.Visibility = Visibility.Collapsed;

                this.chkPageContextToggle.IsChecked = false;
                this.chkPageContextToggle.Visibility = Visibility.Collapsed;
                this.tabConValue.Visibility = Visibility.Collapsed;
                this.btnValidatePageContext.Visibility = Visibility.Collapsed;

                this.lblSearchTextDraw.Content = "Draw a rectangle around a text identifier";
                this.lblSearchText.Content = "Text used to identify this document";
                this.lblFriendlyName.Content = "Identifier name";
            }
            else
            {
                this.pnlSearchTextOccurances.Visibility = Visibility.Visible;

                this.chkPageContextToggle.IsChecked = false;
                this.chkPageContextToggle.Visibility = Visibility.Visible;
                this.btnValidatePageContext.Visibility = Visibility.Visible;

                // Tables replace both position tabs with the table selection tab.
                if (this.mSynchronizationLandmark is TableLandmark)
                {
                    this.lblSearchTextDraw.Content = "Draw a rectangle around a landmark";
                    this.lblSearchText.Content = "Landmark text";
                    this.lblFriendlyName.Content = "Table name";

                    this.tabFixedPosition.Visibility = Visibility.Collapsed;
                    this.tabFloatingPosition.Visibility = Visibility.Collapsed;
                    this.tabSelectTable.Visibility = Visibility.Visible;
                }
                else
                {
                    this.lblSearchTextDraw.Content = "Draw a rectangle around a landmark";
                    this.lblSearchText.Content = "Landmark text";
                    this.lblFriendlyName.Content = "Landmark name";

                    this.tabFixedPosition.Visibility = Visibility.Visible;
                    this.tabFloatingPosition.Visibility = Visibility.Collapsed;
                    this.tabSelectTable.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Selection callback for the table's stop text. It stores the trimmed text, validates it
        /// into the table landmark and leaves drawing mode.
        /// </summary>
        private void EndTextSelected(object sender, TextSelectedEventArgs args)
        {
            this.txtEndText.Text = args.SelectedText.Trim();
            this.ValidateEndText();
            this.btnEndTextDraw.IsChecked = false;
            this.UpdateHighlights(true);
        }

        /// <summary>
        /// Same pattern for the variable-length stop text of a text landmark.
        /// </summary>
        private void VarLengthTextSelected(object sender, TextSelectedEventArgs args)
        {
            this.txtVarLengthText.Text = args.SelectedText.Trim();
            this.ValidateVarLengthText();
            this.btnVarLengthDraw.IsChecked = false;
            this.UpdateHighlights(true);
        }

        /// <summary>
        /// Selection callback for the fixed value area. The rectangle becomes offsets from the
        /// landmark's value start. If the landmark has no value start yet, drawing ends with
        /// nothing changed.
        /// </summary>
        private void FixedValueTextSelected(object sender, TextSelectedEventArgs args)
        {
            if (!this.mSynchronizationLandmark.GetValueStart(out float valueX, out float valueY))
            {
                this.btnFixedValueDraw.IsChecked = false;
                this.UpdateHighlights(true);
                return;
            }

            // Example: a value start of (200, 500) and a selection at left 260, top 480, right
            // 300, bottom 470 give SearchX 60, SearchY 20, width 40 and height 10.
            this.mSynchronizationLandmark.SearchX = (int)(args.Left - valueX);
            this.mSynchronizationLandmark.SearchY = (int)(valueY - args.Top);
            this.mSynchronizationLandmark.SearchWidth = (int)(args.Right - args.Left);
            this.mSynchronizationLandmark.SearchHeight = (int)(args.Top - args.Bottom);

            this.txtFixedValueX.Text = this.mSynchronizationLandmark.SearchX.ToString();
            // Errors left over from an earlier failed validation are cleared, since the numbers
            // now come from the drawing.
            this.txtFixedValueX.ErrorMsg = string.Empty;

            this.txtFixedValueY.Text = this.mSynchronizationLandmark.SearchY.ToString();
            this.txtFixedValueY.ErrorMsg = string.Empty;

            this.txtValueWidth.Text = this.mSynchronizationLandmark.SearchWidth.ToString();
            this.txtValueWidth.ErrorMsg = string.Empty;

            this.txtValueHeight.Text = this.mSynchronizationLandmark.SearchHeight.ToString();
            this.txtValueHeight.ErrorMsg = string.Empty;

            // The draw button's Unchecked handler ends text selection and redraws the highlights.
            this.btnFixedValueDraw.IsChecked = false;
        }

        /// <summary>
        /// Selection callback for the page context text, the anchor the landmark is searched from.
        /// It resolves the selection to an exact-match segment and finds which occurrence was
        /// clicked, renumbering it from the start page if needed. It then stores text, occurrence
        /// and position, and finds where the landmark's current item falls after the new anchor.
        /// </summary>
        private void PageContextTextSelected(object sender, TextSelectedEventArgs args)
        {
            this.txtPageContextText.ErrorMsg = string.Empty;
            this.txtPageContextTextOccurrence.ErrorMsg = string.Empty;
            this.txtPageContextPageNumber.ErrorMsg = string.Empty;

            string selectedText = args.SelectedText.Trim();
            if (string.IsNullOrWhiteSpace(selectedText))
            {
                this.txtPageContextText.ErrorMsg = "No text in highlighted area.";
                this.lblMaxPageContextTextOccurrences.Text = "0";
                return;
            }

            // Only the first line of a multi-line selection is used.
            if (selectedText.Contains("\n"))
            {
                selectedText = selectedText.Substring(0, selectedText.IndexOf('\n'));
            }

            // Read before PageContextText is overwritten, so it comes from the landmark as it
            // stood before this selection. It is matched by reference further down.
            IPdfItem synchronizedItem = this.mSynchronizationLandmark.GetPromptPdfItem(this.mConnector);

            this.mSynchronizationLandmark.PageContextText = selectedText;

            PdfSegment[] pdfSegments;
            PdfSegment pdfSegment;
            bool recheck = false;
            // Page context is always matched exactly across all pages. If the selected text is not
            // found, the text of the segment under the rectangle is tried, and recheck records
            // that this fallback was used.
            if (!this.mConnector.FindSegments(this.mSynchronizationLandmark.PageContextText, 1, this.mConnector.Pages.Length, MatchingStrategy.Exact,
                    out pdfSegments))
            {
                recheck = true;
                // Selection page numbers are 0-based while connector and segment pages are
                // 1-based, hence the plus one.
                if (!this.mConnector.FindSegmentInArea(args.PageNumber + 1, (float)args.Left, (float)args.Top, (float)args.Right, (float)args.Bottom, out pdfSegment)
                    || !this.mConnector.FindSegments(pdfSegment.Text, 1, this.mConnector.Pages.Length, MatchingStrategy.Exact, out pdfSegments))
                {
                    this.txtPageContextText.ErrorMsg = "Text cannot be matched in Pdf.";
                    this.lblMaxPageContextTextOccurrences.Text = "0";
                    return;
                }

                selectedText = pdfSegment.Text;
            }

            // Occurrence is the 0-based index of the match that overlaps the rectangle. A match of
            // the same text elsewhere does not count.
            int occurrence = this.GetOverlappingSegmentIndex(args, pdfSegments);
            if (occurrence == -1)
            {
                // A second attempt is made only if the fallback was not used yet: the segment
                // under the rectangle is searched and its overlapping occurrence taken. The
                // assignment inside the condition keeps occurrence for the code after this block.
                if (recheck || !this.mConnector.FindSegmentInArea(args.PageNumber + 1, (float)args.Left, (float)args.Top, (float)args.Right, (float)args.Bottom, out pdfSegment)
                    || !this.mConnector.FindSegments(pdfSegment.Text, 1, this.mConnector.Pages.Length, MatchingStrategy.Exact, out pdfSegments)
                    || (occurrence = this.GetOverlappingSegmentIndex(args, pdfSegments)) == -1)
                {
                    this.txtPageContextText.ErrorMsg = "Text cannot be matched in Pdf.";
                    this.txtPageContextText.Text = selectedText;
                    this.lblMaxPageContextTextOccurrences.Text = "0";
                    return;
                }

                selectedText = pdfSegments[occurrence].Text;
            }

            // With a start page above 1, the occurrence must count from that page, so the clicked
            // segment is searched again and found by object identity. Example: matches on pages 1,
            // 3 and 5, a click on page 5 and start page 3. Index 2 among all pages becomes index 1
            // in the restricted list, stored as occurrence 2.
            if (this.mSynchronizationLandmark.PageContextStartPage > 1)
            {
                PdfSegment originalSynchronizedSegment = pdfSegments[occurrence];
                if (originalSynchronizedSegment.PageNumber < args.PageNumber)
                {
                    this.mSynchronizationLandmark.PageContextStartPage = args.PageNumber;
                }

                if (!this.mConnector.FindSegments(selectedText, this.mSynchronizationLandmark.PageContextStartPage, this.mConnector.Pages.Length, MatchingStrategy.Exact,
                        out pdfSegments))
                {
                    this.txtPageContextText.ErrorMsg = "Text cannot be matched from specified start page.";
                    this.txtPageContextText.Text = selectedText;
                    this.lblMaxPageContextTextOccurrences.Text = "0";
                    return;
                }

                // Identity comparison, not text comparison, because every match in the list has
                // the same text.
                occurrence = -1;
                for (int segmentIndex = 0; segmentIndex < pdfSegments.Length; segmentIndex++)
                {
                    if (ReferenceEquals(pdfSegments[segmentIndex], originalSynchronizedSegment))
                    {
                        occurrence = segmentIndex;
                        break;
                    }
                }

                if (occurrence == -1)
                {
                    this.txtPageContextText.ErrorMsg = "Text cannot be matched from specified start page.";
                    this.txtPageContextText.Text = selectedText;
                    this.lblMaxPageContextTextOccurrences.Text = "0";
                    return;
                }
            }
            else
            {
                // Without an explicit start page, occurrences count from page 1.
                this.mSynchronizationLandmark.PageContextStartPage = 1;
            }

            this.mSynchronizationLandmark.PageContextText = selectedText;
            // Stored 1-based: list index 0 is occurrence 1.
            this.mSynchronizationLandmark.PageContextOccurrence = occurrence + 1;
            this.mSynchronizationLandmark.UpdatePageContextPosition(pdfSegments[occurrence]);

            this.txtPageContextText.Text = this.mSynchronizationLandmark.PageContextText;

            this.txtPageContextPageNumber.Text = this.mSynchronizationLandmark.PageContextStartPage.ToString();

            this.txtPageContextTextOccurrence.Text = this.mSynchronizationLandmark.PageContextOccurrence.ToString();

            this.lblMaxPageContextTextOccurrences.Text = pdfSegments.Length.ToString();

            // Finds the landmark's item among the landmark text's matches counted from the new
            // anchor segment and shows its 1-based position, so the landmark keeps pointing at the
            // same item. If it is not found, the occurrence box keeps its old value.
            if (synchronizedItem != null && this.mConnector.FindSegments(this.mSynchronizationLandmark.SearchText, pdfSegments[occurrence],
                    this.mSynchronizationLandmark.MatchingStrategy, out PdfSegment[] itemSegments))
            {
                for (int segmentIndex = 0; segmentIndex < itemSegments.Length; segmentIndex++)
                {
                    if (ReferenceEquals(itemSegments[segmentIndex], synchronizedItem))
                    {
                        this.txtSearchTextOccurrence.Text = (segmentIndex + 1).ToString();
                        break;
                    }
                }
            }

            // Both sections now count as validated, which turns on revalidation when their boxes
            // lose focus.
            this.mSearchTextValidated = true;
            this.mPageContextValidated = true;

            this.btnPageContextDraw.IsChecked = false;
        }

        /// <summary>
        /// Selection callback for the search text. Identifiers take the first match in the document
        /// and get a unique name. Landmarks store which occurrence overlaps the rectangle and get a
        /// unique name; table landmarks then drop or refit their table depending on whether the
        /// page changed.
        /// </summary>
        private void SearchTextSelected(object sender, TextSelectedEventArgs args)
        {
            this.txtSearchText.ErrorMsg = string.Empty;
            this.txtSearchTextOccurrence.ErrorMsg = string.Empty;
            this.txtFriendlyName.ErrorMsg = string.Empty;

            string selectedText = args.SelectedText;
            if (string.IsNullOrWhiteSpace(selectedText))
            {
                this.txtSearchText.ErrorMsg = "No text in highlighted area.";
                this.lblMaxLandmarkOccurrence.Text = "0";
                return;
            }

            // Only the first line is kept, and it is trimmed after cutting so surrounding
            // whitespace of that line goes too.
            if (selectedText.Contains("\n"))
            {
                selectedText = selectedText.Substring(0, selectedText.IndexOf('\n'));
            }

            selectedText = selectedText.Trim();

            PdfSegment[] pdfSegments;
            PdfSegment pdfSegment;
            bool recheck = false;
            // Searches with the strategy currently chosen in the combo, falling back to the
            // segment under the rectangle just as PageContextTextSelected does.
            if (!this.mConnector.FindSegments(selectedText, 1, this.mConnector.Pages.Length, (MatchingStrategy)this.cBoxSearchTextMatchingStrategy.SelectedIndex,
                    out pdfSegments))
            {
                recheck = true;
                if (!this.mConnector.FindSegmentInArea(args.PageNumber + 1, (float)args.Left, (float)args.Top, (float)args.Right, (float)args.Bottom, out pdfSegment)
                    || !this.mConnector.FindSegments(pdfSegment.Text, 1, this.mConnector.Pages.Length, (MatchingStrategy)this.cBoxSearchTextMatchingStrategy.SelectedIndex,
                        out pdfSegments))
                {
                    this.txtSearchText.ErrorMsg = "Text cannot be matched in Pdf.";
                    this.txtSearchText.Text = selectedText;
                    this.lblMaxLandmarkOccurrence.Text = "0";
                    return;
                }

                selectedText = pdfSegment.Text;
            }

            int occurrence = this.GetOverlappingSegmentIndex(args, pdfSegments);
            if (occurrence == -1)
            {
                if (recheck || !this.mConnector.FindSegmentInArea(args.PageNumber + 1, (float)args.Left, (float)args.Top, (float)args.Right, (float)args.Bottom, out pdfSegment)
                    || !this.mConnector.FindSegments(pdfSegment.Text, 1, this.mConnector.Pages.Length, (MatchingStrategy)this.cBoxSearchTextMatchingStrategy.SelectedIndex,
                        out pdfSegments) || (occurrence = this.GetOverlappingSegmentIndex(args, pdfSegments)) == -1)
                {
                    this.txtSearchText.ErrorMsg = "Text cannot be matched in Pdf.";
                    this.txtSearchText.Text = selectedText;
                    this.lblMaxLandmarkOccurrence.Text = "0";
                    return;
                }

                selectedText = pdfSegments[occurrence].Text;
            }

            // No occurrence is stored for identifiers; their position comes from the first match
            // in the document, which need not be the one drawn.
            if (this.mIsIdentifier)
            {
                this.mSynchronizationTextIdentifier.SearchText = selectedText;
                this.mSynchronizationTextIdentifier.FriendlyName = selectedText;
                // The name prefix is applied before the uniqueness check, so the unique name
                // already includes the prefix.
                this.mEditorForm.ApplyNamePrefix(this.mSynchronizationTextIdentifier);
                this.mSynchronizationTextIdentifier.FriendlyName = this.mEditorForm.GetUniqueTextIdentifierName(this.mSynchronizationTextIdentifier.FriendlyName,
                    this.mReferenceToEditingTextIdentifier);
                this.mSynchronizationTextIdentifier.UpdatePosition(pdfSegments[0]);

                this.txtFriendlyName.Text = this.mSynchronizationTextIdentifier.FriendlyName;
                this.txtSearchText.Text = this.mSynchronizationTextIdentifier.SearchText;
                this.mSynchronizationTextIdentifier.MatchingStrategy = (MatchingStrategy)this.cBoxSearchTextMatchingStrategy.SelectedIndex;

                // A duplicate search text only shows the error panel here. SaveChanges rejects it
                // later through ValidateSearchText.
                if (!this.mEditorForm.IsTextIdentifierAvailable(this.mSynchronizationTextIdentifier.SearchText,
                        this.mSynchronizationTextIdentifier.MatchingStrategy, this.mReferenceToEditingTextIdentifier))
                {
                    this.pnlDuplicateError.Visibility = Visibility.Visible;
                }
                else
                {
                    this.pnlDuplicateError.Visibility = Visibility.Collapsed;
                }

                this.btnSearchTextDraw.IsChecked = false;

                this.UpdateHighlights();

                return;
            }

            // The page is read before UpdatePosition moves the landmark, so a move to another page
            // can be detected below.
            int oldPage = this.mSynchronizationLandmark.PageNumber;

            this.mSynchronizationLandmark.SearchText = selectedText;
            this.mSynchronizationLandmark.MatchingStrategy = (MatchingStrategy)this.cBoxSearchTextMatchingStrategy.SelectedIndex;
            // Occurrence is 1-based: index 0 in the match list is occurrence 1.
            this.mSynchronizationLandmark.Occurrence = occurrence + 1;
            this.mSynchronizationLandmark.UpdatePosition(pdfSegments[occurrence]);

            this.mSynchronizationLandmark.FriendlyName = selectedText;
            this.mEditorForm.ApplyNamePrefix(this.mSynchronizationLandmark);
            this.mSynchronizationLandmark.FriendlyName = this.mEditorForm.GetUniqueLandmarkName(this.mSynchronizationLandmark.FriendlyName, this.mReferenceToEditingLandmark);

            this.txtFriendlyName.Text = this.mSynchronizationLandmark.FriendlyName;
            this.txtSearchText.Text = this.mSynchronizationLandmark.SearchText;
            this.txtSearchTextOccurrence.Text = this.mSynchronizationLandmark.Occurrence.ToString();
            this.lblMaxLandmarkOccurrence.Text = pdfSegments.Length.ToString();

            // Table numbers are per page, so a table landmark that moved to another page loses its
            // table and columns. On the same page, its fixed search box is recomputed from the new
            // position.
            if (this.mSynchronizationLandmark is TableLandmark tableLandmark)
            {
                if (tableLandmark.PageNumber != oldPage)
                {
                    this.ClearSelectedTable(tableLandmark);
                }
                else
                {
                    tableLandmark.UpdateTableFixedPosition(this.mConnector);
                }
            }

            // The button's Unchecked handler redraws the highlights and moves focus to the name
            // box.
            this.btnSearchTextDraw.IsChecked = false;
            this.mSearchTextValidated = true;
        }

        /// <summary>
        /// Returns the index of the first segment that is on the selection's page and intersects
        /// the selected rectangle, or -1. The index follows the order FindSegments returned, so it
        /// equals the occurrence minus one. Position is built in left, bottom, right, top order,
        /// while IntersectsWithArea takes left, top, right, bottom.
        /// </summary>
        private int GetOverlappingSegmentIndex(TextSelectedEventArgs args, PdfSegment[] segments)
        {
            Position selectedPosition = new Position(args.Left, args.Bottom, args.Right, args.Top);
            for (int i = 0; i < segments.Length; i++)
            {
                PdfSegment currentSegment = segments[i];

                if (args.PageNumber + 1 == currentSegment.PageNumber
                    && selectedPosition.IntersectsWithArea(currentSegment.Left, currentSegment.Top, currentSegment.Right, currentSegment.Bottom))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Loads the working copy into the controls for editing. Landmarks are first revalidated
        /// against the document, through page context when they have one. That way position,
        /// occurrence and the maximum counts are current before the value tab is filled.
        /// </summary>
        private void PopulateWizard()
        {
            if (this.mIsIdentifier)
            {
                if (this.mSynchronizationTextIdentifier == null)
                {
                    return;
                }

                this.txtFriendlyName.Text = this.mSynchronizationTextIdentifier.FriendlyName;
                // Focus goes to the name box with its text selected, ready to be typed over.
                FocusManager.SetFocusedElement(this.mEditorForm, this.txtFriendlyName.TextBox);
                this.txtFriendlyName.TextBox.SelectAll();

                this.txtSearchText.Text = this.mSynchronizationTextIdentifier.SearchText;
                this.cBoxSearchTextMatchingStrategy.SelectedIndex = (int)this.mSynchronizationTextIdentifier.MatchingStrategy;

                // Marks the search text as validated, so a later focus loss revalidates it.
                this.mSearchTextValidated = true;

                this.UpdateHighlights();

                return;
            }

            if (this.mSynchronizationLandmark == null)
            {
                return;
            }

            this.txtFriendlyName.Text = this.mSynchronizationLandmark.FriendlyName;
            FocusManager.SetFocusedElement(this.mEditorForm, this.txtFriendlyName.TextBox);
            this.txtFriendlyName.TextBox.SelectAll();

            this.txtSearchText.Text = this.mSynchronizationLandmark.SearchText;
            this.txtSearchTextOccurrence.Text = this.mSynchronizationLandmark.Occurrence.ToString();
            this.cBoxSearchTextMatchingStrategy.SelectedIndex = (int)this.mSynchronizationLandmark.MatchingStrategy;

            if (!string.IsNullOrWhiteSpace(this.mSynchronizationLandmark.PageContextText))
            {
                this.txtPageContextText.Text = this.mSynchronizationLandmark.PageContextText;

                this.txtPageContextPageNumber.Text = this.mSynchronizationLandmark.PageContextStartPage.ToString();

                this.txtPageContextTextOccurrence.Text = this.mSynchronizationLandmark.PageContextOccurrence.ToString();

                // Checking the toggle fires its Checked handler, which shows the page context
                // panel and turns on page context drawing.
                this.chkPageContextToggle.IsChecked = true;

                this.ValidatePageContext();
            }
            else
            {
                this.ValidateSearchText();
            }

            this.chkRedact.IsChecked = this.mSynchronizationLandmark.ForRedaction;

            this.tabConValue.Visibility = Visibility.Visible;

            // Table landmarks fill the table tab; other landmarks choose the fixed or floating tab
            // from IsFixedValue.
            switch (this.mSynchronizationLandmark)
            {
                case TableLandmark tableLandmark:
                    this.PopulateTableValue(tableLandmark);
                    break;
                default:
                    if (this.mSynchronizationLandmark.IsFixedValue)
                    {
                        this.PopulateFixedValue();
                    }
                    else
                    {
                        this.PopulateFloatingValue();
                    }
                    break;
            }

            this.UpdateHighlights();
        }

        /// <summary>
        /// Fills the table tab from a stored table landmark. The column combo gets generic
        /// placeholder entries, since no data table is read here.
        /// </summary>
        private void PopulateTableValue(TableLandmark landmark)
        {
            this.cBoxTableFill.SelectedIndex = (int)landmark.TableFill;

            if (landmark.CanSpan)
            {
                this.chkCanSpan.IsChecked = true;
                this.txtDistanceFromBottom.Text = landmark.DistanceFromBottom.ToString();
                this.txtEndText.Text = landmark.EndText;
            }

            this.txtNewColumnName.IsEnabled = true;
            this.cBoxColumnName.IsEnabled = true;
            this.fSelectorTable.IsEnabled = true;
            this.chkReplaceHeaders.IsEnabled = true;
            this.chkSplitRows.IsEnabled = true;

            // The Checked handler is detached while the box is checked, so it does not refill
            // column names from the data table and overwrite the stored ones.
            if (landmark.StartRowOffset > 0)
            {
                this.chkReplaceHeaders.Checked -= this.chkReplaceHeaders_Checked;
                this.chkReplaceHeaders.IsChecked = true;
                this.chkReplaceHeaders.Checked += this.chkReplaceHeaders_Checked;

                // StartRowOffset is shown as the header row number; 0 means headers are not
                // replaced and the box keeps its reset value.
                this.txtHeaderRow.Text = landmark.StartRowOffset.ToString();
                this.txtHeaderRow.IsEnabled = true;
            }

            this.chkSplitRows.IsChecked = landmark.SplitRows;

            this.cBoxColumnName.Items.Clear();


            for (int k = 0; k < landmark.Columns.Length; k++)
            {
                this.cBoxColumnName.Items.Add($"Col{k + 1}");
            }

            this.cBoxColumnName.SelectedIndex = 0;

            // Only the first column is loaded into the editors. cBoxColumnName_SelectionChanged
            // loads the other columns when they are selected.
            if (landmark.UseAdvanced)
            {
                this.chkTableAdvanced.IsChecked = true;

                if (landmark.Columns.Length > 0)
                {
                    this.txtNewColumnName.Text = landmark.Columns[0].Name;

                    if (landmark.Columns[0].FilterOptions.IsFilteredValue)
                    {
                        this.fSelectorTable.Populate(landmark.Columns[0].FilterOptions);
                    }
                    else
                    {
                        this.fSelectorTable.ResetOptions(true);
                    }
                }
            }

            this.tabSelectTable.IsSelected = true;
        }

        /// <summary>
        /// Fills the fixed position fields and shows the controls for the landmark's subtype: text
        /// landmarks get variable length and the value filter, optical mark landmarks get the mark
        /// type.
        /// </summary>
        private void PopulateFixedValue()
        {
            this.txtFixedValueX.Text = this.mSynchronizationLandmark.SearchX.ToString();
            this.txtFixedValueY.Text = this.mSynchronizationLandmark.SearchY.ToString();
            this.txtValueWidth.Text = this.mSynchronizationLandmark.SearchWidth.ToString();
            this.txtValueHeight.Text = this.mSynchronizationLandmark.SearchHeight.ToString();
            this.cBoxValueAlignment.SelectedIndex = (int)this.mSynchronizationLandmark.ValueAlignment;
            this.cBoxValueType.SelectedIndex = (int)this.mSynchronizationLandmark.ValueType;

            switch (this.mSynchronizationLandmark)
            {
                case TextLandmark textLandmark:
                    this.cBoxOpticalMarkType.SelectedIndex = 0;
                    this.pnlOpticalMarkType.Visibility = Visibility.Collapsed;

                    this.pnlVarLength.Visibility = Visibility.Visible;
                    this.fSelectorValue.Visibility = Visibility.Visible;
                    if (!string.IsNullOrEmpty(textLandmark.VarLengthText))
                    {
                        this.chkVarLength.IsChecked = true;
                        this.txtVarLengthText.Text = textLandmark.VarLengthText;
                    }

                    this.fSelectorValue.Populate(textLandmark.FilterOptions);
                    break;
                case OmrLandmark omrLandmark:
                    this.cBoxOpticalMarkType.SelectedIndex = (int)omrLandmark.OpticalMarkType;
                    this.pnlOpticalMarkType.Visibility = Visibility.Visible;

                    this.chkVarLength.IsChecked = false;
                    this.pnlVarLength.Visibility = Visibility.Collapsed;
                    this.fSelectorValue.FilterEnabled = false;
                    this.fSelectorValue.Visibility = Visibility.Collapsed;
                    break;
            }

            // Fixed fields are now revalidated on focus loss; floating ones are not.
            this.mFixedPositionValidated = true;
            this.mFloatingPositionValidated = false;
            this.tabFixedPosition.IsSelected = true;
        }

        /// <summary>
        /// Floating value settings: whitespace distances, search position and orientation, then the
        /// floating tab is selected.
        /// </summary>
        private void PopulateFloatingValue()
        {
            this.txtWhitespaceStart.Text = this.mSynchronizationLandmark.WhitespaceStart.ToString();
            this.txtWhitespaceEnd.Text = this.mSynchronizationLandmark.WhitespaceEnd.ToString();
            this.txtWhitespaceBetweenLines.Text = this.mSynchronizationLandmark.WhitespaceBetweenLines.ToString();
            this.posChoice.Choice = this.mSynchronizationLandmark.ValueSearchPosition;
            this.cBoxValueOrientation.SelectedIndex = (int)this.mSynchronizationLandmark.ValueOrientation;

            this.mFixedPositionValidated = false;
            this.mFloatingPositionValidated = true;
            this.tabFloatingPosition.IsSelected = true;
        }

        /// <summary>
        /// Redraws the page highlights for the working item. In identifier mode it draws the
        /// identifier area. In landmark mode it draws either every table on the landmark's page,
        /// while table selection is on, or the landmark with its value area. scrollToArea false
        /// leaves the view where it is.
        /// </summary>
        private void UpdateHighlights(bool scrollToArea = true)
        {
            this.mEditorForm.ClearHighlights();

            if (this.mIsIdentifier)
            {
                if (this.mSynchronizationTextIdentifier == null)
                {
                    return;
                }

                // A zero or negative width or height means no position yet, so nothing is drawn.
                if (this.mSynchronizationTextIdentifier.Right - this.mSynchronizationTextIdentifier.Left <= 0
                    || this.mSynchronizationTextIdentifier.Top - this.mSynchronizationTextIdentifier.Bottom <= 0)
                {
                    return;
                }

                if (scrollToArea)
                {
                    this.mEditorForm.ScrollToAreaIfNotVisible(this.mSynchronizationTextIdentifier);
                }

                this.mEditorForm.AddHighlight(this.mSynchronizationTextIdentifier, true);
                return;
            }

            if (this.mSynchronizationLandmark == null)
            {
                return;
            }

            // While table selection is on, each table gets a clickable outline tagged with its
            // page and table number for HighlightClicked.
            if (this.btnTableSelect.IsChecked.GetValueOrDefault())
            {
                // Page 0 means the landmark has not been placed, so table selection mode is turned
                // off instead.
                if (this.mSynchronizationLandmark.PageNumber == 0)
                {
                    this.btnTableSelect.IsChecked = false;
                    return;
                }

                PdfPage pdfPage = this.mConnector.Pages[this.mSynchronizationLandmark.PageNumber - 1];

                // Table numbers run from 1 to TableCount.
                for (int tableIndex = 1; tableIndex <= pdfPage.TableCount; ++tableIndex)
                {
                    Position tablePosition = pdfPage.GetTableBounds(tableIndex);

                    this.mEditorForm.AddHighlight(pdfPage.PageNumber, (float)tablePosition.Left, (float)tablePosition.Top, (float)tablePosition.Right, (float)tablePosition.Bottom,
                        new TableContainer { PageNumber = pdfPage.PageNumber, TableNumber = tableIndex }, true);
                }

                return;
            }

            if (this.mSynchronizationLandmark.Right - this.mSynchronizationLandmark.Left <= 0 || this.mSynchronizationLandmark.Top - this.mSynchronizationLandmark.Bottom <= 0)
            {
                return;
            }

            // The value area can be dragged only while the value tab is visible and the table tab
            // is not selected; otherwise dragging is turned off.
            bool enableModifications = this.tabConValue.Visibility == Visibility.Visible && !this.tabSelectTable.IsSelected;

            if (enableModifications)
            {
                this.mEditorForm.EnableHighlightModification(this.HighlightMoved, this.HighlightResized);
            }
            else
            {
                this.mEditorForm.DisableHighlightModification();
            }

            if (scrollToArea)
            {
                this.mEditorForm.ScrollToAreaIfNotVisible(this.mSynchronizationLandmark);
            }

            this.mEditorForm.ToggleLandmarkHighlight(this.mSynchronizationLandmark, true, true, enableModifications);
        }

        /// <summary>
        /// Reads search text, strategy and occurrence from the controls into the working copy and
        /// finds the matching segment. It returns false, with an error message, when the text is
        /// empty or not found. Identifiers take the first match and are checked for duplicates.
        /// Landmarks clamp the occurrence to the number of matches, counted across the document or
        /// from the page context anchor.
        /// </summary>
        private bool ValidateSearchText()
        {
            // Set even when validation fails, so later focus changes keep revalidating.
            this.mSearchTextValidated = true;
            this.txtSearchText.ErrorMsg = string.Empty;
            this.txtSearchTextOccurrence.ErrorMsg = string.Empty;
            this.pnlDuplicateError.Visibility = Visibility.Collapsed;

            if (string.IsNullOrWhiteSpace(this.txtSearchText.Text))
            {
                this.txtSearchText.ErrorMsg = "Search text cannot be empty.";
                return false;
            }

            PdfSegment[] pdfSegments;
            if (this.mIsIdentifier)
            {
                this.mSynchronizationTextIdentifier.SearchText = this.txtSearchText.Text;
                this.mSynchronizationTextIdentifier.MatchingStrategy = (MatchingStrategy)this.cBoxSearchTextMatchingStrategy.SelectedIndex;

                // Identifiers are searched across every page, from page 1 to the last.
                if (!this.mConnector.FindSegments(this.mSynchronizationTextIdentifier.SearchText, 1, this.mConnector.Pages.Length, this.mSynchronizationTextIdentifier.MatchingStrategy,
                        out pdfSegments))
                {
                    this.lblMaxLandmarkOccurrence.Text = "0";
                    this.txtSearchText.ErrorMsg = "Text cannot be matched in Pdf.";
                    return false;
                }

                this.mSynchronizationTextIdentifier.UpdatePosition(pdfSegments[0]);

                if (!this.mEditorForm.IsTextIdentifierAvailable(this.mSynchronizationTextIdentifier.SearchText,
                        this.mSynchronizationTextIdentifier.MatchingStrategy, this.mReferenceToEditingTextIdentifier))
                {
                    this.pnlDuplicateError.Visibility = Visibility.Visible;
                    return false;
                }

                return true;
            }

            // A non-numeric occurrence becomes 1, and zero or a negative value is raised to 1.
            if (!int.TryParse(this.txtSearchTextOccurrence.Text, out int textOccurrence))
            {
                textOccurrence = 1;
                this.txtSearchTextOccurrence.Text = textOccurrence.ToString();
            }

            textOccurrence = Math.Max(textOccurrence, 1);

            this.mSynchronizationLandmark.SearchText = this.txtSearchText.Text;
            this.mSynchronizationLandmark.MatchingStrategy = (MatchingStrategy)this.cBoxSearchTextMatchingStrategy.SelectedIndex;

            // With page context, the anchor is the PageContextOccurrence-th exact match of the
            // context text from its start page, and landmark matches are counted from that
            // segment.
            if (!string.IsNullOrEmpty(this.mSynchronizationLandmark.PageContextText))
            {
                if (!this.mConnector.FindSegments(this.mSynchronizationLandmark.PageContextText, this.mSynchronizationLandmark.PageContextStartPage,
                        this.mConnector.Pages.Length, MatchingStrategy.Exact, out pdfSegments))
                {
                    // A context that cannot be found returns false with no message here;
                    // ValidatePageContext sets that message before it calls this method.
                    return false;
                }

                // An occurrence larger than the number of context matches is flagged on the page
                // context occurrence box.
                if (this.mSynchronizationLandmark.PageContextOccurrence > pdfSegments.Length)
                {
                    this.txtPageContextTextOccurrence.ErrorMsg = OUT_OF_BOUNDS_MESSAGE;
                    return false;
                }

                if (!this.mConnector.FindSegments(this.mSynchronizationLandmark.SearchText, pdfSegments[this.mSynchronizationLandmark.PageContextOccurrence - 1],
                        this.mSynchronizationLandmark.MatchingStrategy, out pdfSegments))
                {
                    this.txtSearchTextOccurrence.Text = "0";
                    this.lblMaxLandmarkOccurrence.Text = "0";
                    this.txtSearchText.ErrorMsg = "Text cannot be matched in Pdf.";
                    return false;
                }
            }
            else if (!this.mConnector.FindSegments(this.mSynchronizationLandmark.SearchText, 1, this.mConnector.Pages.Length, this.mSynchronizationLandmark.MatchingStrategy,
                         out pdfSegments))
            {
                this.txtSearchTextOccurrence.Text = "0";
                this.lblMaxLandmarkOccurrence.Text = "0";
                this.txtSearchText.ErrorMsg = "Text cannot be matched in Pdf.";
                return false;
            }

            int oldPage = this.mSynchronizationLandmark.PageNumber;
            // Clamped to the number of matches: occurrence 5 with 3 matches becomes 3.
            this.mSynchronizationLandmark.Occurrence = Math.Min(textOccurrence, pdfSegments.Length);
            this.mSynchronizationLandmark.UpdatePosition(pdfSegments[this.mSynchronizationLandmark.Occurrence - 1]);
            this.txtSearchTextOccurrence.Text = this.mSynchronizationLandmark.Occurrence.ToString();
            this.lblMaxLandmarkOccurrence.Text = pdfSegments.Length.ToString();

            // Same page-change rule as in SearchTextSelected: a new page clears the table, the
            // same page refits it.
            if (this.mSynchronizationLandmark is TableLandmark tableLandmark)
            {
                if (tableLandmark.PageNumber != oldPage)
                {
                    this.ClearSelectedTable(tableLandmark);
                }
                else
                {
                    tableLandmark.UpdateTableFixedPosition(this.mConnector);
                }
            }

            return true;
        }

        /// <summary>
        /// Drops the selected table: table number 0, no columns and a zero search box. The column
        /// editors stay disabled until a new table is clicked.
        /// </summary>
        private void ClearSelectedTable(TableLandmark tableLandmark)
        {
            tableLandmark.TableNumber = 0;
            tableLandmark.Columns = new TableColumn[0];
            tableLandmark.SearchX = 0;
            tableLandmark.SearchY = 0;
            tableLandmark.SearchWidth = 0;
            tableLandmark.SearchHeight = 0;

            this.cBoxColumnName.Items.Clear();
            this.cBoxColumnName.IsEnabled = false;
            this.txtNewColumnName.Clear();
            this.txtNewColumnName.IsEnabled = false;

            this.fSelectorTable.IsEnabled = false;
            this.fSelectorTable.FilterEnabled = false;
            this.fSelectorTable.ResetOptions(true);

            this.chkReplaceHeaders.IsEnabled = false;
            this.chkReplaceHeaders.IsChecked = false;
            this.chkSplitRows.IsEnabled = false;
            this.chkSplitRows.IsChecked = false;
        }

        /// <summary>
        /// Validates the page context inputs and moves the anchor. It keeps the landmark's
        /// occurrence pointing at the same item and then validates the search text. Both validated
        /// flags are set first, so focus loss revalidates either section.
        /// </summary>
        private bool ValidatePageContext()
        {
            this.mPageContextValidated = true;
            this.mSearchTextValidated = true;

            this.txtPageContextText.ErrorMsg = string.Empty;
            this.txtPageContextTextOccurrence.ErrorMsg = string.Empty;
            this.txtPageContextPageNumber.ErrorMsg = string.Empty;

            // Read before the page context fields change, so it comes from the landmark's item
            // under the previous anchor.
            IPdfItem synchronizedItem = this.mSynchronizationLandmark.GetPromptPdfItem(this.mConnector);

            // A non-numeric occurrence becomes 1, and values below 1 are raised to 1.
            if (!int.TryParse(this.txtPageContextTextOccurrence.Text, out int pageContextOccurrence))
            {
                pageContextOccurrence = 1;
                this.txtPageContextTextOccurrence.Text = pageContextOccurrence.ToString();
            }

            pageContextOccurrence = Math.Max(pageContextOccurrence, 1);

            // Start page: a non-number or a value below 1 becomes 1. Values past the last page are
            // reported just below.
            if (!int.TryParse(this.txtPageContextPageNumber.Text, out int pageContextStartPage))
            {
                this.mSynchronizationLandmark.PageContextStartPage = 1;
                this.txtPageContextPageNumber.Text = this.mSynchronizationLandmark.PageContextStartPage.ToString();
            }
            else
            {
                this.mSynchronizationLandmark.PageContextStartPage = Math.Max(pageContextStartPage, 1);
            }

            // Both input errors are collected before returning, so the user sees all of them.
            bool inputsValid = true;
            if (string.IsNullOrWhiteSpace(this.txtPageContextText.Text))
            {
                this.txtPageContextText.ErrorMsg = "Search text cannot be empty.";
                inputsValid = false;
            }

            if (this.mSynchronizationLandmark.PageContextStartPage > this.mConnector.Pages.Length)
            {
                this.txtPageContextPageNumber.ErrorMsg = OUT_OF_BOUNDS_MESSAGE;
                inputsValid = false;
            }

            if (!inputsValid)
            {
                return false;
            }

            this.mSynchronizationLandmark.PageContextText = this.txtPageContextText.Text;

            if (!this.mConnector.FindSegments(this.mSynchronizationLandmark.PageContextText, this.mSynchronizationLandmark.PageContextStartPage, this.mConnector.Pages.Length,
                    MatchingStrategy.Exact, out PdfSegment[] pageContextSegments))
            {
                this.txtPageContextText.ErrorMsg = "Text cannot be matched in Pdf.";
                this.lblMaxPageContextTextOccurrences.Text = "0";
                inputsValid = false;
            }

            // The occurrence is clamped to the match count, or set to 0 when nothing matches.
            if (pageContextSegments.Length != 0)
            {
                this.mSynchronizationLandmark.PageContextOccurrence = Math.Min(pageContextOccurrence, pageContextSegments.Length);
                this.mSynchronizationLandmark.UpdatePageContextPosition(pageContextSegments[this.mSynchronizationLandmark.PageContextOccurrence - 1]);
            }
            else
            {
                this.mSynchronizationLandmark.PageContextOccurrence = 0;
            }

            this.txtPageContextTextOccurrence.Text = this.mSynchronizationLandmark.PageContextOccurrence.ToString();
            this.lblMaxPageContextTextOccurrences.Text = pageContextSegments.Length.ToString();

            // Same step as in PageContextTextSelected. It finds the landmark's item among matches
            // counted from the new anchor and updates the occurrence box, which ValidateSearchText
            // reads next.
            if (synchronizedItem != null && inputsValid && this.mConnector.FindSegments(this.mSynchronizationLandmark.SearchText,
                    pageContextSegments[this.mSynchronizationLandmark.PageContextOccurrence - 1], this.mSynchronizationLandmark.MatchingStrategy, out PdfSegment[] itemSegments))
            {
                for (int segmentIndex = 0; segmentIndex < itemSegments.Length; segmentIndex++)
                {
                    if (ReferenceEquals(itemSegments[segmentIndex], synchronizedItem))
                    {
                        this.txtSearchTextOccurrence.Text = (segmentIndex + 1).ToString();
                        break;
                    }
                }
            }

            if (!inputsValid)
            {
                return false;
            }

            // Search text validation runs last, so landmark matches are counted from the updated
            // anchor.
            return this.ValidateSearchText();
        }

        /// <summary>
        /// Requires a non-blank name and checks it with the editor form. Identifier names must be
        /// unused; landmark names must pass the form's document value name check, which supplies
        /// its own error text.
        /// </summary>
        private bool ValidateFriendlyName()
        {
            this.txtFriendlyName.ErrorMsg = string.Empty;

            if (string.IsNullOrWhiteSpace(this.txtFriendlyName.Text))
            {
                if (this.mIsIdentifier)
                {
                    this.txtFriendlyName.ErrorMsg = "You must specify a friendly name for the Text Identifier.";
                }
                else
                {
                    this.txtFriendlyName.ErrorMsg = "You must specify a friendly name for the Landmark.";
                }

                return false;
            }

            if (this.mIsIdentifier)
            {
                if (!this.mEditorForm.IsTextIdentifierNameAvailable(this.txtFriendlyName.Text, this.mReferenceToEditingTextIdentifier))
                {
                    this.txtFriendlyName.ErrorMsg = "Another identifier is already using this name.";
                    return false;
                }

                this.mSynchronizationTextIdentifier.FriendlyName = this.txtFriendlyName.Text;
            }
            else
            {
                // The landmark name is stored before the check, so the working copy holds the
                // typed name even when it is rejected.
                this.mSynchronizationLandmark.FriendlyName = this.txtFriendlyName.Text;
                if (!this.mEditorForm.IsValidDocumentTypeValueName(this.mSynchronizationLandmark.FriendlyName, this.mReferenceToEditingLandmark, out string errorString))
                {
                    this.txtFriendlyName.ErrorMsg = errorString;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Parses the four offset fields into the working copy and checks that the resulting value
        /// rectangle lies on the landmark's page. The search text is validated first because the
        /// offsets are relative to the landmark's position. Text landmarks also store or clear the
        /// value filter here.
        /// </summary>
        private bool ValidateFixedValuePosition()
        {
            this.txtFixedValueX.ErrorMsg = string.Empty;
            this.txtFixedValueY.ErrorMsg = string.Empty;
            this.txtValueWidth.ErrorMsg = string.Empty;
            this.txtValueHeight.ErrorMsg = string.Empty;
            this.fSelectorValue.NotAllowedCharsErrorMsg = string.Empty;

            if (!this.ValidateSearchText())
            {
                return false;
            }

            bool valid = true;
            if (!int.TryParse(this.txtFixedValueX.Text, out int x))
            {
                this.txtFixedValueX.ErrorMsg = INVALID_VALUE_MESSAGE;

                valid = false;
            }

            if (!int.TryParse(this.txtFixedValueY.Text, out int y))
            {
                this.txtFixedValueY.ErrorMsg = INVALID_VALUE_MESSAGE;

                valid = false;
            }

            if (!int.TryParse(this.txtValueWidth.Text, out int width))
            {
                this.txtValueWidth.ErrorMsg = INVALID_VALUE_MESSAGE;

                valid = false;
            }

            if (!int.TryParse(this.txtValueHeight.Text, out int height))
            {
                this.txtValueHeight.ErrorMsg = INVALID_VALUE_MESSAGE;

                valid = false;
            }

            // Nothing is written to the landmark unless all four numbers parse.
            if (!valid)
            {
                return false;
            }

            this.mSynchronizationLandmark.SearchX = x;
            this.mSynchronizationLandmark.SearchY = y;
            this.mSynchronizationLandmark.SearchWidth = width;
            this.mSynchronizationLandmark.SearchHeight = height;

            // GetValueRect turns the stored offsets into page coordinates.
            Position valueRect = this.mSynchronizationLandmark.GetValueRect(true);

            if (valueRect == null)
            {
                return false;
            }

            // Left and right are checked against the page width. Top and bottom are checked by
            // magnitude against the page height.
            if (valueRect.Left < 0 || valueRect.Left > this.mConnector.Pages[this.mSynchronizationLandmark.PageNumber - 1].InternalWidth)
            {
                this.txtFixedValueX.ErrorMsg = WITHIN_PAGE;
                valid = false;
            }

            if (Math.Abs(valueRect.Top) > Math.Abs(this.mConnector.Pages[this.mSynchronizationLandmark.PageNumber - 1].InternalHeight))
            {
                this.txtFixedValueY.ErrorMsg = WITHIN_PAGE;
                valid = false;
            }

            if (valueRect.Right < 0 || valueRect.Right > this.mConnector.Pages[this.mSynchronizationLandmark.PageNumber - 1].InternalWidth)
            {
                this.txtValueWidth.ErrorMsg = WITHIN_PAGE;
                valid = false;
            }

            if (Math.Abs(valueRect.Bottom) > Math.Abs(this.mConnector.Pages[this.mSynchronizationLandmark.PageNumber - 1].InternalHeight))
            {
                this.txtValueHeight.ErrorMsg = WITHIN_PAGE;
                valid = false;
            }

            // Opens the advanced panel so the fields carrying page-bounds errors become visible.
            if (!valid)
            {
                this.chkFixedPositionAdvanced.IsChecked = true;
            }

            // The filter is saved or cleared even when the bounds check failed.
            if (this.mSynchronizationLandmark is TextLandmark textLandmark)
            {
                if (this.fSelectorValue.FilterEnabled)
                {
                    this.fSelectorValue.Save(textLandmark.FilterOptions);
                }
                else
                {
                    textLandmark.FilterOptions.ClearOptions();
                }
            }

            return valid;
        }

        /// <summary>
        /// Parses the whitespace settings for a floating value. Start and end must be integers;
        /// between lines may be empty, which stores 0. Search position and orientation are copied
        /// from their controls only when all numbers parse.
        /// </summary>
        private bool ValidateFloatingValuePosition()
        {
            this.txtWhitespaceStart.ErrorMsg = string.Empty;
            this.txtWhitespaceEnd.ErrorMsg = string.Empty;
            this.txtWhitespaceBetweenLines.ErrorMsg = string.Empty;

            bool valid = true;
            int whitespaceBetweenLines = 0;

            if (!int.TryParse(this.txtWhitespaceStart.Text, out int whitespaceStart))
            {
                this.txtWhitespaceStart.ErrorMsg = INVALID_VALUE_MESSAGE;

                valid = false;
            }

            if (!int.TryParse(this.txtWhitespaceEnd.Text, out int whitespaceEnd))
            {
                this.txtWhitespaceEnd.ErrorMsg = INVALID_VALUE_MESSAGE;

                valid = false;
            }

            if (!string.IsNullOrEmpty(this.txtWhitespaceBetweenLines.Text) && !int.TryParse(this.txtWhitespaceBetweenLines.Text, out whitespaceBetweenLines))
            {
                this.txtWhitespaceBetweenLines.ErrorMsg = INVALID_VALUE_MESSAGE;

                valid = false;
            }

            if (!valid)
            {
                return false;
            }

            this.mSynchronizationLandmark.WhitespaceStart = whitespaceStart;
            this.mSynchronizationLandmark.WhitespaceEnd = whitespaceEnd;
            this.mSynchronizationLandmark.WhitespaceBetweenLines = whitespaceBetweenLines;
            this.mSynchronizationLandmark.ValueSearchPosition = this.posChoice.Choice;
            this.mSynchronizationLandmark.ValueOrientation = (SearchOrientation)this.cBoxValueOrientation.SelectedIndex;

            return true;
        }

        /// <summary>
        /// Drag-resize callback from the editor form. The highlight tag says which part was
        /// resized: the fixed value box, or one of the whitespace zones around a floating value.
        /// The new size goes into the working copy and into the matching text box.
        /// </summary>
        private void HighlightResized(object sender, HighlightEventArgs e)
        {
            if (!(e.Tag is LandmarkModificationTags))
            {
                return;
            }

            Position valueRect;
            switch ((LandmarkModificationTags)e.Tag)
            {
                case LandmarkModificationTags.Fixed:
                    valueRect = this.mSynchronizationLandmark.GetValueRect(true);
                    // The offsets move by the change in the box's left and top edges. Example: a
                    // value box at left 120, top 500 resized to left 130, top 490. SearchX grows
                    // by 10, and SearchY, measured downward, also grows by 10. Width and height
                    // stay at least 1.
                    this.mSynchronizationLandmark.SearchX += (int)(e.Left - valueRect.Left);
                    this.mSynchronizationLandmark.SearchY -= (int)(e.Top - valueRect.Top);
                    this.mSynchronizationLandmark.SearchWidth = (int)Math.Max(e.Right - e.Left, 1);
                    this.mSynchronizationLandmark.SearchHeight = (int)Math.Max(e.Top - e.Bottom, 1);

                    this.txtFixedValueX.Text = this.mSynchronizationLandmark.SearchX.ToString();
                    this.txtFixedValueY.Text = this.mSynchronizationLandmark.SearchY.ToString();
                    this.txtValueWidth.Text = this.mSynchronizationLandmark.SearchWidth.ToString();
                    this.txtValueHeight.Text = this.mSynchronizationLandmark.SearchHeight.ToString();
                    break;
                case LandmarkModificationTags.BeforeWS:
                    this.mSynchronizationLandmark.WhitespaceStart = (int)(e.Right - e.Left);
                    this.txtWhitespaceStart.Text = this.mSynchronizationLandmark.WhitespaceStart.ToString();
                    break;
                case LandmarkModificationTags.AfterWS:
                    this.mSynchronizationLandmark.WhitespaceEnd = (int)(e.Right - e.Left);
                    this.txtWhitespaceEnd.Text = this.mSynchronizationLandmark.WhitespaceEnd.ToString();

                    // Only this case redraws the highlights.
                    this.UpdateHighlights();
                    break;
                case LandmarkModificationTags.BetweenLinesWS:
                    this.mSynchronizationLandmark.WhitespaceBetweenLines = (int)(e.Top - e.Bottom);
                    this.txtWhitespaceBetweenLines.Text = this.mSynchronizationLandmark.WhitespaceBetweenLines.ToString();
                    break;
            }
        }

        /// <summary>
        /// Drag-move callback; it updates the offsets and size the same way as the Fixed resize
        /// case.
        /// </summary>
        private void HighlightMoved(object sender, HighlightEventArgs e)
        {
            Position valueRect = this.mSynchronizationLandmark.GetValueRect(true);
            this.mSynchronizationLandmark.SearchX += (int)(e.Left - valueRect.Left);
            this.mSynchronizationLandmark.SearchY -= (int)(e.Top - valueRect.Top);
            this.mSynchronizationLandmark.SearchWidth = (int)Math.Max(e.Right - e.Left, 1);
            this.mSynchronizationLandmark.SearchHeight = (int)Math.Max(e.Top - e.Bottom, 1);

            this.txtFixedValueX.Text = this.mSynchronizationLandmark.SearchX.ToString();
            this.txtFixedValueY.Text = this.mSynchronizationLandmark.SearchY.ToString();
            this.txtValueWidth.Text = this.mSynchronizationLandmark.SearchWidth.ToString();
            this.txtValueHeight.Text = this.mSynchronizationLandmark.SearchHeight.ToString();
        }

        private void btnDiscard_Click(object sender, RoutedEventArgs e)
        {
            // Discarding only raises the event; the edited item was never modified.
            this.ExitButtonClicked?.Invoke(sender, e);

            this.mEditorForm.DisableHighlightModification();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            this.SaveChanges(false);

            this.mEditorForm.DisableHighlightModification();
        }

        private void btnSaveAdd_Click(object sender, RoutedEventArgs e)
        {
            this.SaveChanges(true);
        }

        /// <summary>
        /// Validates everything the user filled in and, if all is valid, hands the item to
        /// listeners. Name and search sections are both validated before returning, so every error
        /// shows at once. When editing, the working item is copied into the original if both have
        /// the same type. After a value type change, the new object is handed over with the list
        /// item so the receiver can swap it.
        /// </summary>
        private void SaveChanges(bool keepOpen)
        {
            bool valid = true;

            if (!this.ValidateFriendlyName())
            {
                valid = false;
            }

            // With page context on, ValidatePageContext also validates the search text.
            if (this.chkPageContextToggle.IsChecked.GetValueOrDefault())
            {
                if (!this.ValidatePageContext())
                {
                    valid = false;
                }
            }
            else if (!this.ValidateSearchText())
            {
                valid = false;
            }

            if (!valid)
            {
                return;
            }

            if (this.mIsIdentifier)
            {
                EditorCompleteArgs<TextIdentifier> args;
                if (this.mReferenceToEditingTextIdentifier != null)
                {
                    this.mSynchronizationTextIdentifier.CopyTo(this.mReferenceToEditingTextIdentifier);

                    args = new EditorCompleteArgs<TextIdentifier>(this.mReferenceToEditingTextIdentifier, keepOpen, this.mListItem);
                }
                else
                {
                    args = new EditorCompleteArgs<TextIdentifier>(this.mSynchronizationTextIdentifier, keepOpen, null);
                }

                this.TextIdentifierEditCompleted?.Invoke(this, args);

                if (keepOpen)
                {
                    this.CreateTextIdentifier();
                }
            }
            else
            {
                this.mSynchronizationLandmark.ForRedaction = this.chkRedact.IsChecked.GetValueOrDefault();
                // The selected tab decides between a fixed and a floating value.
                this.mSynchronizationLandmark.IsFixedValue = this.tabFixedPosition.IsSelected;

                switch (this.mSynchronizationLandmark)
                {
                    case TableLandmark _:
                    {
                        if (!this.ValidateTableValue())
                        {
                            return;
                        }

                        break;
                    }
                    default:
                    {
                        if (this.mSynchronizationLandmark.IsFixedValue)
                        {
                            if (!this.ValidateFixedValuePosition())
                            {
                                return;
                            }

                            // A checked variable length box also needs its stop text.
                            if (this.chkVarLength.IsChecked.GetValueOrDefault() && !this.ValidateVarLengthText())
                            {
                                return;
                            }
                        }
                        else
                        {
                            if (!this.ValidateFloatingValuePosition())
                            {
                                return;
                            }
                        }

                        break;
                    }
                }

                EditorCompleteArgs<Landmark> args;
                if (this.mReferenceToEditingLandmark != null)
                {
                    // CopyTo needs matching types. The runtime types differ only when
                    // cBoxValueType has swapped the working copy.
                    if (this.mSynchronizationLandmark.GetType() == this.mReferenceToEditingLandmark.GetType())
                    {
                        this.mSynchronizationLandmark.CopyTo(this.mReferenceToEditingLandmark);

                        args = new EditorCompleteArgs<Landmark>(this.mReferenceToEditingLandmark, keepOpen, this.mListItem);
                    }
                    else
                    {
                        args = new EditorCompleteArgs<Landmark>(this.mSynchronizationLandmark, keepOpen, this.mListItem);
                    }
                }
                else
                {
                    args = new EditorCompleteArgs<Landmark>(this.mSynchronizationLandmark, keepOpen, null);
                }

                this.LandmarkEditCompleted?.Invoke(this, args);

                // The next item is created only after listeners have handled the event, so they
                // receive the saved object rather than a reset one.
                if (keepOpen)
                {
                    switch (this.mSynchronizationLandmark)
                    {
                        case TableLandmark _:
                            this.CreateTable();
                            break;
                        default:
                            this.CreateLandmark();
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the table selection and copies the table options into the landmark. The table
        /// number must exist on the landmark's page. The selected column's name and filter are
        /// committed here, because cBoxColumnName_SelectionChanged commits a column only when
        /// another one is selected.
        /// </summary>
        private bool ValidateTableValue()
        {
            if (!(this.mSynchronizationLandmark is TableLandmark tableLandmark))
            {
                return false;
            }

            if (tableLandmark.TableNumber < 1 || tableLandmark.TableNumber > this.mConnector.Pages[tableLandmark.PageNumber - 1].TableCount)
            {
                this.pnlInvalidTableError.Visibility = Visibility.Visible;
                return false;
            }

            this.pnlInvalidTableError.Visibility = Visibility.Collapsed;

            if (this.chkReplaceHeaders.IsChecked.GetValueOrDefault())
            {
                // The header row text becomes StartRowOffset; without replace headers it is 0.
                if (int.TryParse(this.txtHeaderRow.Text, out int rowOffset))
                {
                    tableLandmark.StartRowOffset = rowOffset;

                    this.txtHeaderRow.ErrorMsg = string.Empty;
                }
                else
                {
                    tableLandmark.StartRowOffset = 0;

                    this.txtHeaderRow.ErrorMsg = OUT_OF_BOUNDS_MESSAGE;
                }
            }
            else
            {
                this.txtHeaderRow.ErrorMsg = string.Empty;
                tableLandmark.StartRowOffset = 0;
            }

            tableLandmark.SplitRows = this.chkSplitRows.IsChecked.GetValueOrDefault();

            bool valid = true;
            // Both span checks run, so both errors can show together.
            if (this.chkCanSpan.IsChecked.GetValueOrDefault())
            {
                tableLandmark.CanSpan = true;

                if (!this.ValidateDistanceFromBottom())
                {
                    valid = false;
                }

                if (!this.ValidateEndText())
                {
                    valid = false;
                }
            }
            else
            {
                tableLandmark.CanSpan = false;
            }

            if (this.chkTableAdvanced.IsChecked.GetValueOrDefault())
            {
                tableLandmark.UseAdvanced = true;

                if (this.cBoxColumnName.SelectedIndex >= 0 && this.cBoxColumnName.SelectedIndex < tableLandmark.Columns.Length)
                {
                    TableColumn column = tableLandmark.Columns[this.cBoxColumnName.SelectedIndex];

                    column.Name = this.GetUniqueColumnName(tableLandmark, column, this.txtNewColumnName.Text.Trim());
                    this.txtNewColumnName.Text = column.Name;

                    if (this.fSelectorTable.FilterEnabled)
                    {
                        this.fSelectorTable.Save(column.FilterOptions);
                    }
                    else
                    {
                        column.FilterOptions.ClearOptions();
                    }
                }
            }
            else
            {
                tableLandmark.UseAdvanced = false;
            }

            return valid;
        }

        /// <summary>
        /// Validates the same sections as SaveChanges except the name. It then shows the value the
        /// landmark would extract from the current document, without saving.
        /// </summary>
        private void btnShowValue_Click(object sender, RoutedEventArgs e)
        {
            if (this.chkPageContextToggle.IsChecked.GetValueOrDefault())
            {
                if (!this.ValidatePageContext())
                {
                    return;
                }
            }
            else if (!this.ValidateSearchText())
            {
                return;
            }

            this.mFixedPositionValidated = true;
            this.UpdateHighlights(false);

            this.mSynchronizationLandmark.IsFixedValue = !this.tabFloatingPosition.IsSelected;

            switch (this.mSynchronizationLandmark)
            {
                case TableLandmark _:
                {
                    if (!this.ValidateTableValue())
                    {
                        return;
                    }

                    break;
                }
                default:
                {
                    if (this.mSynchronizationLandmark.IsFixedValue)
                    {
                        if (!this.ValidateFixedValuePosition())
                        {
                            return;
                        }

                        if (this.chkVarLength.IsChecked.GetValueOrDefault() && !this.ValidateVarLengthText())
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (!this.ValidateFloatingValuePosition())
                        {
                            return;
                        }
                    }

                    break;
                }
            }

            ShowValueDialog.ShowLandmarkValue(this.mConnector, this.mEditorForm, this.mSynchronizationLandmark);
        }

        /// <summary>
        /// Explicit floating validation. Success turns on revalidation on focus loss and redraws.
        /// </summary>
        private void btnValidateFloatingPosition_Click(object sender, RoutedEventArgs e)
        {
            if (!this.ValidateFloatingValuePosition())
            {
                return;
            }

            this.mFloatingPositionValidated = true;
            this.UpdateHighlights();
        }

        /// <summary>
        /// Enters table selection mode: other drawing modes end, dragging and text selection are
        /// turned off, and UpdateHighlights draws the clickable table outlines.
        /// </summary>
        private void btnTableSelect_Checked(object sender, RoutedEventArgs e)
        {
            this.UncheckDrawingButtons(this.btnTableSelect);

            this.mEditorForm.DisableHighlightModification();
            this.mEditorForm.DisableTextSelection();
            this.UpdateHighlights();
        }

        private void btnTableSelect_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UpdateHighlights();
        }

        /// <summary>
        /// The draw buttons are mutually exclusive modes. Checking one unchecks the rest, clears
        /// the highlights and registers its own selection callback with the editor form.
        /// </summary>
        private void btnSearchTextDraw_Checked(object sender, RoutedEventArgs e)
        {
            this.UncheckDrawingButtons(this.btnSearchTextDraw);

            this.mEditorForm.ClearHighlights();
            this.mEditorForm.DisableHighlightModification();
            this.mEditorForm.EnableTextSelection(this.SearchTextSelected);
        }

        /// <summary>
        /// After the search text is drawn, focus moves to the name box so the suggested name can be
        /// accepted or typed over.
        /// </summary>
        private void btnSearchTextDraw_Unchecked(object sender, RoutedEventArgs e)
        {
            this.mEditorForm.DisableTextSelection();

            this.UpdateHighlights();

            FocusManager.SetFocusedElement(this.mEditorForm, this.txtFriendlyName.TextBox);
            this.txtFriendlyName.TextBox.SelectAll();
        }

        private void btnFixedValueDraw_Checked(object sender, RoutedEventArgs e)
        {
            this.UncheckDrawingButtons(this.btnFixedValueDraw);

            this.mEditorForm.ClearHighlights();
            this.mEditorForm.DisableHighlightModification();
            this.mEditorForm.EnableTextSelection(this.FixedValueTextSelected, true);
        }

        /// <summary>
        /// Leaving fixed value drawing ends text selection and shows the new value box.
        /// </summary>
        private void btnFixedValueDraw_Unchecked(object sender, RoutedEventArgs e)
        {
            this.mEditorForm.DisableTextSelection();

            this.UpdateHighlights();
        }

        private void btnPageContextDraw_Checked(object sender, RoutedEventArgs e)
        {
            this.UncheckDrawingButtons(this.btnPageContextDraw);

            this.mEditorForm.ClearHighlights();
            this.mEditorForm.DisableHighlightModification();
            this.mEditorForm.EnableTextSelection(this.PageContextTextSelected);
        }

        /// <summary>
        /// Leaving page context drawing revalidates the context when the toggle is still on, so
        /// typed changes take effect.
        /// </summary>
        private void btnPageContextDraw_Unchecked(object sender, RoutedEventArgs e)
        {
            this.mEditorForm.DisableTextSelection();

            if (this.chkPageContextToggle.IsChecked.GetValueOrDefault())
            {
                this.ValidatePageContext();
            }

            this.UpdateHighlights();
        }

        /// <summary>
        /// These search handlers revalidate only after the search text has been validated once, so
        /// an untouched new wizard shows no errors.
        /// </summary>
        private void txtSearchText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mSearchTextValidated)
            {
                return;
            }

            this.ValidateSearchText();
            this.UpdateHighlights();
        }

        private void cBoxLandmarkTextMatchingStrategy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.mSearchTextValidated)
            {
                return;
            }

            this.ValidateSearchText();
            this.UpdateHighlights();
        }

        private void txtLandmarkOccurrence_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mSearchTextValidated)
            {
                return;
            }

            this.ValidateSearchText();
            this.UpdateHighlights();
        }

        private void txtFriendlyName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mSearchTextValidated)
            {
                return;
            }

            this.ValidateFriendlyName();
        }

        /// <summary>
        /// Each fixed position box revalidates the whole fixed area, since all four numbers are
        /// parsed together.
        /// </summary>
        private void txtFixedValueX_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mFixedPositionValidated)
            {
                return;
            }

            this.ValidateFixedValuePosition();
            this.UpdateHighlights();
        }

        private void txtFixedValueY_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mFixedPositionValidated)
            {
                return;
            }

            this.ValidateFixedValuePosition();
            this.UpdateHighlights();
        }

        private void txtValueHeight_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mFixedPositionValidated)
            {
                return;
            }

            this.ValidateFixedValuePosition();
            this.UpdateHighlights();
        }

        private void txtValueWidth_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mFixedPositionValidated)
            {
                return;
            }

            this.ValidateFixedValuePosition();
            this.UpdateHighlights();
        }

        /// <summary>
        /// Runs on value tab switches. SelectionChanged bubbles up from nested selectors such as
        /// combo boxes, so only events raised by the tab control itself are handled. Switching to
        /// floating fills empty whitespace fields with 0, 5 and 15 and validates them. Switching
        /// back marks the value as fixed.
        /// </summary>
        private void tabConValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!ReferenceEquals(e.OriginalSource, this.tabConValue) || this.mIsIdentifier || this.tabConValue.Visibility != Visibility.Visible)
            {
                return;
            }

            if (this.mSynchronizationLandmark == null)
            {
                return;
            }

            if (this.tabFloatingPosition.IsSelected)
            {
                this.mSynchronizationLandmark.IsFixedValue = false;
                if (string.IsNullOrEmpty(this.txtWhitespaceStart.Text))
                {
                    this.txtWhitespaceStart.Text = "0";
                }

                if (string.IsNullOrEmpty(this.txtWhitespaceEnd.Text))
                {
                    this.txtWhitespaceEnd.Text = "5";
                }

                if (string.IsNullOrEmpty(this.txtWhitespaceBetweenLines.Text))
                {
                    this.txtWhitespaceBetweenLines.Text = "15";
                }

                this.ValidateFloatingValuePosition();
            }
            else
            {
                this.mSynchronizationLandmark.IsFixedValue = true;
            }

            this.UpdateHighlights();
        }

        /// <summary>
        /// Floating settings go straight into the working copy as soon as they change, without
        /// waiting for validation.
        /// </summary>
        private void posChoice_ChoiceChanged(object sender, ChoiceChangedArgs e)
        {
            if (this.mSynchronizationLandmark == null)
            {
                return;
            }

            this.mSynchronizationLandmark.ValueSearchPosition = this.posChoice.Choice;
        }

        private void cBoxValueOrientation_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.mSynchronizationLandmark == null)
            {
                return;
            }

            this.mSynchronizationLandmark.ValueOrientation = (SearchOrientation)this.cBoxValueOrientation.SelectedIndex;
        }

        /// <summary>
        /// The whitespace boxes revalidate only after the floating section has been validated or
        /// populated once.
        /// </summary>
        private void txtWhitespaceStart_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mFloatingPositionValidated)
            {
                return;
            }

            this.ValidateFloatingValuePosition();
            this.UpdateHighlights();
        }

        private void txtWhitespaceEnd_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mFloatingPositionValidated)
            {
                return;
            }

            this.ValidateFloatingValuePosition();
            this.UpdateHighlights();
        }

        private void txtWhitespaceBetweenLines_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mFloatingPositionValidated)
            {
                return;
            }

            this.ValidateFloatingValuePosition();
            this.UpdateHighlights();
        }

        /// <summary>
        /// Checks the landmark, or the page context when it is on. The first success reveals the
        /// value tab and starts the next step: table selection for tables, fixed value drawing for
        /// other landmarks.
        /// </summary>
        private void btnValidatePageContext_Click(object sender, RoutedEventArgs e)
        {
            if (this.chkPageContextToggle.IsChecked.GetValueOrDefault())
            {
                if (!this.ValidatePageContext())
                {
                    return;
                }
            }
            else if (!this.ValidateSearchText())
            {
                return;
            }

            if (this.tabConValue.Visibility != Visibility.Visible)
            {
                this.tabConValue.Visibility = Visibility.Visible;

                switch (this.mSynchronizationLandmark)
                {
                    case TableLandmark _:
                        this.btnTableSelect.IsChecked = true;
                        break;
                    default:
                        this.btnFixedValueDraw.IsChecked = true;
                        break;
                }
            }
        }

        /// <summary>
        /// The page context boxes revalidate only after a page context selection or validation has
        /// happened.
        /// </summary>
        private void txtPageContextPageNumber_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mPageContextValidated)
            {
                return;
            }

            this.ValidatePageContext();
            this.UpdateHighlights();
        }

        private void txtPageContextText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mPageContextValidated)
            {
                return;
            }

            this.ValidatePageContext();

            this.UpdateHighlights();
        }

        private void txtPageContextTextOccurrence_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!this.mPageContextValidated)
            {
                return;
            }

            this.ValidatePageContext();

            this.UpdateHighlights();
        }

        /// <summary>
        /// Switches between text and optical mark landmarks. If the edited landmark has a delete
        /// warning and the type would change, the user must confirm. Declining restores the old
        /// index, which re-enters this handler with the original type and no prompt. Index 0 means
        /// text; any other index means optical mark.
        /// </summary>
        private void cBoxValueType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.mSynchronizationLandmark == null || this.mSynchronizationLandmark is TableLandmark)
            {
                return;
            }

            if (!string.IsNullOrEmpty(this.mReferenceToEditingLandmark?.DeleteWarning)
                && this.cBoxValueType.SelectedIndex != (int)this.mReferenceToEditingLandmark.ValueType)
            {
                if (MessageBox.Show(this.mReferenceToEditingLandmark.DeleteWarning, "Microsoft Visual Studio", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    this.cBoxValueType.SelectedIndex = (int)this.mReferenceToEditingLandmark.ValueType;
                    return;
                }
            }

            if (this.cBoxValueType.SelectedIndex == 0)
            {
                this.pnlOpticalMarkType.Visibility = Visibility.Collapsed;

                this.pnlVarLength.Visibility = Visibility.Visible;
                this.fSelectorValue.Visibility = Visibility.Visible;

                if (!(this.mSynchronizationLandmark is TextLandmark))
                {
                    // The working copy is replaced through the subtype's copy constructor. The
                    // edited landmark keeps its old type, which SaveChanges relies on to detect
                    // the change.
                    this.mSynchronizationLandmark = new TextLandmark(this.mSynchronizationLandmark);
                }
            }
            else
            {
                this.pnlOpticalMarkType.Visibility = Visibility.Visible;

                this.pnlVarLength.Visibility = Visibility.Collapsed;
                this.fSelectorValue.Visibility = Visibility.Collapsed;

                if (!(this.mSynchronizationLandmark is OmrLandmark))
                {
                    this.mSynchronizationLandmark = new OmrLandmark(this.mSynchronizationLandmark);
                }
            }
        }

        /// <summary>
        /// The optical mark type is written straight into an optical mark working copy and ignored
        /// for other types.
        /// </summary>
        private void cBoxOpticalMarkType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(this.mSynchronizationLandmark is OmrLandmark omrLandmark))
            {
                return;
            }

            omrLandmark.OpticalMarkType = (AbbyyOpticalMarkType)this.cBoxOpticalMarkType.SelectedIndex;
        }

        /// <summary>
        /// Focus on an input ends any drawing mode and redraws.
        /// </summary>
        private void StopDrawing_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!this.IsDrawButtonChecked())
            {
                return;
            }

            this.UncheckDrawingButtons(null);
            this.UpdateHighlights();
        }

        /// <summary>
        /// True when any of the six drawing or selection toggles is on.
        /// </summary>
        private bool IsDrawButtonChecked()
        {
            if (this.btnSearchTextDraw.IsChecked.GetValueOrDefault())
            {
                return true;
            }

            if (this.btnPageContextDraw.IsChecked.GetValueOrDefault())
            {
                return true;
            }

            if (this.btnFixedValueDraw.IsChecked.GetValueOrDefault())
            {
                return true;
            }

            if (this.btnVarLengthDraw.IsChecked.GetValueOrDefault())
            {
                return true;
            }

            if (this.btnEndTextDraw.IsChecked.GetValueOrDefault())
            {
                return true;
            }

            if (this.btnTableSelect.IsChecked.GetValueOrDefault())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unchecks every drawing toggle except the given one; null unchecks all of them. Each
        /// toggle's Unchecked handler then runs, which for most of them ends text selection and
        /// redraws.
        /// </summary>
        private void UncheckDrawingButtons(ToggleButton exception)
        {
            if (exception == null)
            {
                this.btnSearchTextDraw.IsChecked = false;
                this.btnPageContextDraw.IsChecked = false;
                this.btnFixedValueDraw.IsChecked = false;
                this.btnVarLengthDraw.IsChecked = false;
                this.btnEndTextDraw.IsChecked = false;
                this.btnTableSelect.IsChecked = false;
                return;
            }

            if (!ReferenceEquals(exception, this.btnSearchTextDraw))
            {
                this.btnSearchTextDraw.IsChecked = false;
            }

            if (!ReferenceEquals(exception, this.btnPageContextDraw))
            {
                this.btnPageContextDraw.IsChecked = false;
            }

            if (!ReferenceEquals(exception, this.btnFixedValueDraw))
            {
                this.btnFixedValueDraw.IsChecked = false;
            }

            if (!ReferenceEquals(exception, this.btnVarLengthDraw))
            {
                this.btnVarLengthDraw.IsChecked = false;
            }

            if (!ReferenceEquals(exception, this.btnEndTextDraw))
            {
                this.btnEndTextDraw.IsChecked = false;
            }

            if (!ReferenceEquals(exception, this.btnTableSelect))
            {
                this.btnTableSelect.IsChecked = false;
            }
        }

        /// <summary>
        /// The null check covers the handler running before named elements exist, as can happen
        /// during InitializeComponent. Checking shows the panel and starts page context drawing.
        /// </summary>
        private void chkPageContextToggle_Checked(object sender, RoutedEventArgs e)
        {
            if (this.svPageContext == null)
            {
                return;
            }

            this.svPageContext.Visibility = Visibility.Visible;

            this.btnPageContextDraw.IsChecked = true;
        }

        /// <summary>
        /// Turning page context off clears the context fields and revalidates the search text
        /// across the whole document.
        /// </summary>
        private void chkPageContextToggle_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.svPageContext == null)
            {
                return;
            }

            this.svPageContext.Visibility = Visibility.Collapsed;

            if (this.mSynchronizationLandmark == null)
            {
                return;
            }

            this.mSynchronizationLandmark.PageContextText = string.Empty;
            this.mSynchronizationLandmark.PageContextStartPage = 0;
            this.mSynchronizationLandmark.PageContextOccurrence = 0;

            this.ValidateSearchText();

            this.btnPageContextDraw.IsChecked = false;

            this.UpdateHighlights();
        }

        /// <summary>
        /// In identifier mode, focus on the name or search text turns on revalidation on focus
        /// loss, since SwitchWizardType hides the validate button for identifiers.
        /// </summary>
        private void txtFriendlyName_GotFocus(object sender, RoutedEventArgs e)
        {
            this.StopDrawing_GotFocus(sender, e);

            if (this.mIsIdentifier)
            {
                this.mSearchTextValidated = true;
            }
        }

        private void txtSearchText_GotFocus(object sender, RoutedEventArgs e)
        {
            this.StopDrawing_GotFocus(sender, e);

            if (this.mIsIdentifier)
            {
                this.mSearchTextValidated = true;
            }

            return;
        }

        /// <summary>
        /// Unchecking variable length clears its stop text from both the box and the text landmark.
        /// </summary>
        private void chkVarLength_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.svVarLength == null)
            {
                return;
            }

            this.svVarLength.Visibility = Visibility.Collapsed;

            this.txtVarLengthText.Clear();

            if (this.mSynchronizationLandmark is TextLandmark textLandmark)
            {
                textLandmark.VarLengthText = string.Empty;
            }
        }

        /// <summary>
        /// Checking only shows the panel; the stop text is stored when it is validated.
        /// </summary>
        private void chkVarLength_Checked(object sender, RoutedEventArgs e)
        {
            if (this.svVarLength != null)
            {
                this.svVarLength.Visibility = Visibility.Visible;
            }
        }

        private void btnVarLengthDraw_Unchecked(object sender, RoutedEventArgs e)
        {
            this.mEditorForm.DisableTextSelection();
        }

        private void btnVarLengthDraw_Checked(object sender, RoutedEventArgs e)
        {
            this.UncheckDrawingButtons(this.btnVarLengthDraw);

            this.mEditorForm.ClearHighlights();
            this.mEditorForm.DisableHighlightModification();
            this.mEditorForm.EnableTextSelection(this.VarLengthTextSelected);
        }

        /// <summary>
        /// Requires non-blank stop text and stores it in the table landmark. It returns false for
        /// anything that is not a table.
        /// </summary>
        private bool ValidateEndText()
        {
            if (string.IsNullOrWhiteSpace(this.txtEndText.Text))
            {
                this.txtEndText.ErrorMsg = "Stop at this text value is required.";
                return false;
            }

            this.txtEndText.ErrorMsg = string.Empty;
            if (!(this.mSynchronizationLandmark is TableLandmark tableLandmark))
            {
                return false;
            }

            tableLandmark.EndText = this.txtEndText.Text;
            return true;
        }

        /// <summary>
        /// Validated on focus loss only while spanning is on.
        /// </summary>
        private void txtEndText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.chkCanSpan.IsChecked == false)
            {
                return;
            }

            this.ValidateEndText();
        }

        /// <summary>
        /// Requires non-blank stop text; it is stored only when the working copy is a text
        /// landmark.
        /// </summary>
        private bool ValidateVarLengthText()
        {
            if (string.IsNullOrWhiteSpace(this.txtVarLengthText.Text))
            {
                this.txtVarLengthText.ErrorMsg = "Stop at this text value is required.";
                return false;
            }

            this.txtVarLengthText.ErrorMsg = string.Empty;
            if (this.mSynchronizationLandmark is TextLandmark textLandmark)
            {
                textLandmark.VarLengthText = this.txtVarLengthText.Text;
            }

            return true;
        }

        private void txtVarLengthText_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.chkVarLength.IsChecked == false)
            {
                return;
            }

            this.ValidateVarLengthText();
        }

        /// <summary>
        /// Clamps the occurrence between 1 and the maximum shown in the label, then revalidates as
        /// on focus loss. Example: maximum 3 and text 4 give 3; text 0 gives 1.
        /// </summary>
        private void txtSearchTextOccurrence_UpDownButtonClicked(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(this.lblMaxLandmarkOccurrence.Text, out int maxOccurrence) && int.TryParse(this.txtSearchTextOccurrence.Text, out int occurrence))
            {
                this.txtSearchTextOccurrence.Text = Math.Min(Math.Max(1, occurrence), maxOccurrence).ToString();
            }

            this.txtLandmarkOccurrence_LostFocus(sender, e);
        }

        /// <summary>
        /// Same clamp for the page context occurrence, using the page context maximum.
        /// </summary>
        private void txtPageContextTextOccurrence_UpDownButtonClicked(object sender, RoutedEventArgs e)
        {
            if (int.TryParse(this.lblMaxPageContextTextOccurrences.Text, out int maxOccurrence) && int.TryParse(this.txtPageContextTextOccurrence.Text, out int occurrence))
            {
                this.txtPageContextTextOccurrence.Text = Math.Min(Math.Max(1, occurrence), maxOccurrence).ToString();
            }

            this.txtPageContextTextOccurrence_LostFocus(sender, e);
        }

        private void txtHeaderRow_UpDownButtonClicked(object sender, RoutedEventArgs e)
        {
            this.txtHeaderRow_LostFocus(sender, e);
        }

        /// <summary>
        /// Normalises the header row to a number of at least 1, with a non-number becoming 1. It
        /// then refills column names from that row of the selected table, or does nothing when no
        /// table is found.
        /// </summary>
        private void txtHeaderRow_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(this.mSynchronizationLandmark is TableLandmark tableLandmark))
            {
                return;
            }

            DataTable dataTable = this.mConnector.Pages[tableLandmark.PageNumber - 1].GetTable(tableLandmark.TableNumber);

            if (dataTable == null)
            {
                return;
            }

            if (int.TryParse(this.txtHeaderRow.Text, out int startRow))
            {
                startRow = Math.Max(1, startRow);
            }
            else
            {
                startRow = 1;
            }

            this.txtHeaderRow.Text = startRow.ToString();

            this.FillInColumnHeaders(tableLandmark, dataTable);
        }

        /// <summary>
        /// Changing alignment moves the value start, so the offsets are recomputed to keep the
        /// value box where it is on the page. Its absolute rectangle is read before the alignment
        /// changes and then measured from the new start. Example: a box at left 200, top 600 and a
        /// new start of (150, 620) give SearchX 50 and SearchY 20.
        /// </summary>
        private void CBoxValueAlignment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.mSynchronizationLandmark == null)
            {
                return;
            }

            Position valueRect = this.mSynchronizationLandmark.GetValueRect(true);

            this.mSynchronizationLandmark.ValueAlignment = (LandmarkValueAlignment)this.cBoxValueAlignment.SelectedIndex;

            this.mSynchronizationLandmark.GetValueStart(out float valueX, out float valueY);

            this.mSynchronizationLandmark.SearchX = (int)(valueRect.Left - valueX);
            this.mSynchronizationLandmark.SearchY = (int)(valueY - valueRect.Top);

            this.txtFixedValueX.Text = this.mSynchronizationLandmark.SearchX.ToString();
            this.txtFixedValueY.Text = this.mSynchronizationLandmark.SearchY.ToString();
        }

        /// <summary>
        /// The advanced panel toggles only change visibility; the null check covers calls made
        /// during XAML loading.
        /// </summary>
        private void ChkFixedPositionAdvanced_Checked(object sender, RoutedEventArgs e)
        {
            if (this.svFixedPositionAdvanced == null)
            {
                return;
            }

            this.svFixedPositionAdvanced.Visibility = Visibility.Visible;
        }

        private void ChkFixedPositionAdvanced_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.svFixedPositionAdvanced == null)
            {
                return;
            }

            this.svFixedPositionAdvanced.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Commits the name and filter of the previously selected column, found through
        /// RemovedItems, then loads the newly selected column into the editors. The first selection
        /// after the list is filled has no removed item and is ignored.
        /// </summary>
        private void cBoxColumnName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(this.mSynchronizationLandmark is TableLandmark tableLandmark))
            {
                return;
            }

            if (e.RemovedItems.Count == 0)
            {
                return;
            }

            int oldIndex = this.cBoxColumnName.Items.IndexOf(e.RemovedItems[0]);
            if (oldIndex < 0 || oldIndex >= tableLandmark.Columns.Length)
            {
                return;
            }

            TableColumn oldColumn = tableLandmark.Columns[oldIndex];

            oldColumn.Name = this.GetUniqueColumnName(tableLandmark, oldColumn, this.txtNewColumnName.Text.Trim());
            this.txtNewColumnName.Text = oldColumn.Name;

            if (this.fSelectorTable.FilterEnabled)
            {
                this.fSelectorTable.Save(oldColumn.FilterOptions);
            }
            else
            {
                oldColumn.FilterOptions.ClearOptions();
            }

            // Stops when nothing new is selected, including after the list was cleared.
            if (oldIndex == this.cBoxColumnName.SelectedIndex || this.cBoxColumnName.SelectedIndex < 0 || this.cBoxColumnName.SelectedIndex >= tableLandmark.Columns.Length)
            {
                return;
            }

            TableColumn newColumn = tableLandmark.Columns[this.cBoxColumnName.SelectedIndex];
            this.txtNewColumnName.Text = newColumn.Name;

            // A column without filter options gets the selector reset and filtering turned off.
            if (newColumn.FilterOptions.IsFilteredValue)
            {
                this.fSelectorTable.Populate(newColumn.FilterOptions);
            }
            else
            {
                this.fSelectorTable.FilterEnabled = false;
                this.fSelectorTable.ResetOptions(true);
            }
        }

        /// <summary>
        /// Sanitises a column name and makes it unique among the landmark's other columns.
        /// Characters other than ASCII letters, digits, underscore, space, line breaks and hyphen
        /// become underscores, so "Unit/Price" becomes "Unit_Price". Each clash goes through
        /// RenameHelper.IncrementName and the check repeats, for up to 10000 rounds. An empty name
        /// is returned unchanged.
        /// </summary>
        private string GetUniqueColumnName(TableLandmark landmark, TableColumn relatedColumn, string newName)
        {
            if (string.IsNullOrEmpty(newName))
            {
                return string.Empty;
            }

            newName = Regex.Replace(newName, @"[^a-zA-Z0-9_ \n\r-]", "_");

            int limitCounter = 10000;

            for (int i = 0; i < limitCounter; ++i)
            {
                bool foundAll = true;

                foreach (TableColumn column in landmark.Columns)
                {
                    if (!ReferenceEquals(column, relatedColumn) && column.Name == newName)
                    {
                        newName = RenameHelper.IncrementName(newName);
                        foundAll = false;
                        break;
                    }
                }

                if (foundAll)
                {
                    break;
                }
            }

            return newName;
        }

        /// <summary>
        /// Replacing headers enables the row box and renames columns from the chosen row.
        /// </summary>
        private void chkReplaceHeaders_Checked(object sender, RoutedEventArgs e)
        {
            if (!(this.mSynchronizationLandmark is TableLandmark tableLandmark))
            {
                return;
            }

            this.txtHeaderRow.IsEnabled = true;

            DataTable dataTable = this.mConnector.Pages[tableLandmark.PageNumber - 1].GetTable(tableLandmark.TableNumber);

            if (dataTable == null)
            {
                return;
            }

            this.FillInColumnHeaders(tableLandmark, dataTable);
        }

        private void chkReplaceHeaders_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.txtHeaderRow != null)
            {
                this.txtHeaderRow.IsEnabled = false;
            }
        }

        /// <summary>
        /// Names columns from one row of the table: the header row box when replace headers is on,
        /// otherwise row 1. A column is renamed when its name is blank or still equals the text of
        /// the previously applied row, so typed names survive. For the selected column, the text
        /// box counts as its name. Example: last row "Qty", "Price", columns "Qty", "Total", new
        /// row "Amount", "Cost". The first becomes "Amount", the second stays "Total".
        /// </summary>
        private void FillInColumnHeaders(TableLandmark landmark, DataTable dataTable)
        {
            int headerRow;

            if (this.chkReplaceHeaders.IsChecked.GetValueOrDefault() && int.TryParse(this.txtHeaderRow.Text, out headerRow))
            {
                headerRow = Math.Max(1, headerRow);
            }
            else
            {
                headerRow = 1;
            }

            // A row past the end changes nothing but is remembered, so the next call treats the
            // previous row as out of range too.
            if (headerRow > dataTable.Rows.Count)
            {
                this.mLastHeaderRowNumber = headerRow;
                return;
            }

            object[] newHeaderValues = dataTable.Rows[headerRow - 1].ItemArray;

            object[] oldHeaderValues;
            // When the previous row no longer exists there is nothing to compare, so only blank
            // names get filled. A last row of 0 is read as the first row.
            if (this.mLastHeaderRowNumber > dataTable.Rows.Count)
            {
                oldHeaderValues = newHeaderValues;
            }
            else
            {
                oldHeaderValues = dataTable.Rows[Math.Max(0, this.mLastHeaderRowNumber - 1)].ItemArray;
            }

            for (int i = 0; i < landmark.Columns.Length; ++i)
            {
                if (i >= newHeaderValues.Length)
                {
                    break;
                }

                string columnCurrentValue;
                TableColumn column = landmark.Columns[i];

                if (i == this.cBoxColumnName.SelectedIndex)
                {
                    columnCurrentValue = this.txtNewColumnName.Text;
                }
                else
                {
                    columnCurrentValue = column.Name;
                }

                // The two arrays are compared by identity: when they are the same array, only
                // blank names are replaced.
                if (string.IsNullOrWhiteSpace(columnCurrentValue) || (!ReferenceEquals(newHeaderValues, oldHeaderValues) && columnCurrentValue == oldHeaderValues[i].ToString()))
                {
                    column.Name = newHeaderValues[i].ToString().Trim();

                    if (i == this.cBoxColumnName.SelectedIndex)
                    {
                        this.txtNewColumnName.Text = column.Name;
                    }
                }
            }

            for (int i = 0; i < landmark.Columns.Length; ++i)
            {
                TableColumn column = landmark.Columns[i];

                if (string.IsNullOrEmpty(column.Name))
                {
                    continue;
                }

                // Columns are processed in order, and each is renamed on a clash with any other
                // column. Of two equal names, the first one processed is the one that changes.
                column.Name = this.GetUniqueColumnName(landmark, column, column.Name);
            }

            // Remembered so the next call can tell auto-filled names from typed ones.
            this.mLastHeaderRowNumber = headerRow;
        }

        /// <summary>
        /// The table panel toggles only change visibility; the null check covers calls made during
        /// XAML loading.
        /// </summary>
        private void chkTableAdvanced_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.svTableAdvanced == null)
            {
                return;
            }

            this.svTableAdvanced.Visibility = Visibility.Collapsed;
        }

        private void chkTableAdvanced_Checked(object sender, RoutedEventArgs e)
        {
            if (this.svTableAdvanced == null)
            {
                return;
            }

            this.svTableAdvanced.Visibility = Visibility.Visible;
        }

        private void chkCanSpan_Unchecked(object sender, RoutedEventArgs e)
        {
            if (this.svCanSpan == null)
            {
                return;
            }

            this.svCanSpan.Visibility = Visibility.Collapsed;
        }

        private void chkCanSpan_Checked(object sender, RoutedEventArgs e)
        {
            if (this.svCanSpan == null)
            {
                return;
            }

            this.svCanSpan.Visibility = Visibility.Visible;
        }

        private void cBoxTableFill_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(this.mSynchronizationLandmark is TableLandmark tableLandmark))
            {
                return;
            }

            // The table fill choice goes straight into the table landmark, cast from the combo
            // index.
            tableLandmark.TableFill = (PdfConnector.TableFill)this.cBoxTableFill.SelectedIndex;
        }

        /// <summary>
        /// The distance from the bottom must be an integer from 0 up to, but not including, the
        /// height of the landmark's page. A landmark without a valid page fails with no message.
        /// </summary>
        private bool ValidateDistanceFromBottom()
        {
            if (!(this.mSynchronizationLandmark is TableLandmark tableLandmark))
            {
                return false;
            }

            if (!int.TryParse(this.txtDistanceFromBottom.Text, out int distanceFromBottom))
            {
                this.txtDistanceFromBottom.ErrorMsg = INVALID_VALUE_MESSAGE;
                return false;
            }

            if (tableLandmark.PageNumber < 1 || tableLandmark.PageNumber > this.mConnector.PageCount)
            {
                return false;
            }

            if (distanceFromBottom < 0 || distanceFromBottom >= this.mConnector.Pages[tableLandmark.PageNumber - 1].InternalHeight)
            {
                this.txtDistanceFromBottom.ErrorMsg = OUT_OF_BOUNDS_MESSAGE;
                return false;
            }

            tableLandmark.DistanceFromBottom = distanceFromBottom;
            this.txtDistanceFromBottom.ErrorMsg = string.Empty;

            return true;
        }

        /// <summary>
        /// Validated on focus loss only while spanning is on.
        /// </summary>
        private void txtDistanceFromBottom_LostFocus(object sender, RoutedEventArgs e)
        {
            if (this.chkCanSpan.IsChecked == false)
            {
                return;
            }

            this.ValidateDistanceFromBottom();
        }

        /// <summary>
        /// Starts drawing the table's stop text. The Unchecked handler only ends text selection and
        /// does not redraw.
        /// </summary>
        private void btnEndTextDraw_Checked(object sender, RoutedEventArgs e)
        {
            this.UncheckDrawingButtons(this.btnEndTextDraw);

            this.mEditorForm.ClearHighlights();
            this.mEditorForm.DisableHighlightModification();
            this.mEditorForm.EnableTextSelection(this.EndTextSelected);
        }

        private void btnEndTextDraw_Unchecked(object sender, RoutedEventArgs e)
        {
            this.mEditorForm.DisableTextSelection();
        }

        /// <summary>
        /// Commits the typed name, made unique, to the selected column, provided that index exists
        /// in the columns array.
        /// </summary>
        private void txtNewColumnName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!(this.mSynchronizationLandmark is TableLandmark tableLandmark))
            {
                return;
            }

            if (tableLandmark.Columns.Length <= this.cBoxColumnName.SelectedIndex)
            {
                return;
            }

            TableColumn column = tableLandmark.Columns[this.cBoxColumnName.SelectedIndex];

            column.Name = this.GetUniqueColumnName(tableLandmark, column, this.txtNewColumnName.Text.Trim());
            this.txtNewColumnName.Text = column.Name;
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Tag attached to table outline highlights. It tells HighlightClicked which 1-based page
        /// and which table number was clicked.
        /// </summary>
        private class TableContainer
        {
            public int PageNumber { get; set; }

            public int TableNumber { get; set; }
        }

        #endregion
    }
}
