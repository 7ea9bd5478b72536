/*
 * Shows a web element and all its ancestors in a grid, lets the user create a control or toggle
 * container status for the chosen row, and searches the rows' formatted HTML. On load the ancestor
 * chain is wrapped in ElementData rows, the initial element's row is selected, and a background
 * task queues each row's text formatting onto the UI thread before enabling the find panel.
 * Selecting a row moves the browser highlight from the old element to the new one, shows its rich
 * text, and starts a background pass that paints search matches in an offscreen RichTextBox and
 * marshals the result back. Searches are posted with BeginInvoke and stop early once the search
 * box no longer holds their text. Each element given a control is appended to the list the caller
 * passed in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using RaltaRix.Adapters;
using System.Xml.XPath;
using RaltaRix.Utils;
using System.Threading;
using System.Drawing;
using RaltaRix.Interop.External.Windows;
using System.Text.RegularExpressions;
using RaltaRix.Utils.Extensions;
using RaltaRix.Diagnostics;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace RaltaRix.Adapters.Design
{
    public partial class SelectElementForm : Form
    {
        /// <summary>
        /// Win32 edit-control message that sets the grey placeholder text; sent to tbSearch during
        /// Load.
        /// </summary>
        private const uint EM_SETCUEBANNER = 0x1501;
        private static readonly string mCreateContainerText = "Create Container";
        /// <summary>
        /// The designer verb strings carry '&amp;' mnemonic markers, which are stripped so the
        /// button shows plain text.
        /// </summary>
        private static readonly string mMakeContainerText = WebControlDesignerHelper.MAKE_CONTAINER_VERB.Replace("&", string.Empty);
        private static readonly string mMakeNonContainerText = WebControlDesignerHelper.MAKE_NON_CONTAINER_VERB.Replace("&", string.Empty);
        private static readonly Color mSearchMatchColor = Color.LightSkyBlue;
        /// <summary>
        /// Colors used when formatting the full OuterHtml in btnExpandHtml_Click and the
        /// abbreviated text in ElementData.EnsureTextFetched.
        /// </summary>
        private static readonly HtmlColorProfile mHtmlColorProfile = new HtmlColorProfile() { BracketColor = Color.Gray, TagColor = Color.MediumPurple, AttributeEqualsColor = Color.Gray, AttributeNameColor = Color.SaddleBrown, AttributeValueColor = Color.DarkGreen, InnerTextColor = Color.Black };
        private readonly ICommonWebTarget mInitialElement;
        private readonly ITargetDesignerContainer mTargetDesignerContainer;
        /// <summary>
        /// Row whose element currently holds the browser highlight; compared by reference in
        /// dgElements_SelectionChanged so reselecting the same row does nothing.
        /// </summary>
        private ElementData mSelectedElementData;
        /// <summary>
        /// List owned by the caller; btnCreateControl_Click appends to it, so it must be non-null
        /// before that button is used, although the constructor does not check it.
        /// </summary>
        private readonly List<ITarget> mElementTargetsCreated;

        public ICommonWebTarget SelectedElement
        {
            get
            {
                // Null when no grid row is selected.
                return GetSelectedRowData()?.Element;
            }
        }

        /// <summary>
        /// ElementData rows whose plain text contains the current search text, in grid order;
        /// rebuilt by SearchListAndElementAttributes and read by the label and next/previous
        /// navigation.
        /// </summary>
        private readonly List<ElementData> mSearchResults = new List<ElementData>();

        public SelectElementForm(ICommonWebTarget element, ITargetDesignerContainer targetDesignerContainer, List<ITarget> elementTargetsCreated)
        {
            if (element == null)
                throw new ArgumentNullException(nameof(element));

            if (targetDesignerContainer == null)
                throw new ArgumentNullException(nameof(targetDesignerContainer));

            mInitialElement = element;
            mTargetDesignerContainer = targetDesignerContainer;
            mElementTargetsCreated = elementTargetsCreated;

            // Fields are assigned before InitializeComponent so they are set before any
            // designer-wired handler can run.
            this.InitializeComponent();
        }

        private void SelectElementForm_Load(object sender, EventArgs e)
        {
            // The context menu only forwards Cut, Copy and Paste to rtbElement, which is
            // read-only.
            ContextMenuStrip rtbContextMenu = new ContextMenuStrip();
            rtbContextMenu.ShowImageMargin = false;

            var cut = new ToolStripMenuItem("Cut");
            cut.Click += delegate (object snd, EventArgs evt)
            {
                rtbElement.Cut();
            };

            rtbContextMenu.Items.Add(cut);


            var copy = new ToolStripMenuItem("Copy");
            copy.Click += delegate (object snd, EventArgs evt)
            {
                rtbElement.Copy();
            };

            rtbContextMenu.Items.Add(copy);


            var paste = new ToolStripMenuItem("Paste");
            paste.Click += delegate (object snd, EventArgs evt)
            {
                rtbElement.Paste();
            };

            rtbContextMenu.Items.Add(paste);


            rtbElement.ContextMenuStrip = rtbContextMenu;

            List<ElementData> items = new List<ElementData>();
            ICommonWebTarget currentElement = mInitialElement;

            // Walks up from the initial element and inserts each one at the front, so the list
            // ends up outermost ancestor first and the initial element last. Every element in the
            // chain needs a designer, or the ElementData constructor throws here.
            while (currentElement != null)
            {
                ElementData data = new ElementData(currentElement, mTargetDesignerContainer);
                items.Insert(0, data);

                currentElement = currentElement.ParentElement;
            }

            // Levels count from the outermost ancestor: with two ancestors the outermost gets
            // Level 1 and the initial element Level 3.
            int i = 1;
            foreach (ElementData data in items)
            {
                data.Level = i;
                i++;
            }

            dgElements.AutoGenerateColumns = false;
            // AutoGenerateColumns is off, so only the designer columns appear, bound by
            // DataPropertyName to ElementData properties.
            dgElements.DataSource = new BindingSource(new BindingList<ElementData>(items), null);

            // Selects the last row, which is the initial element.
            if (dgElements.Rows.Count > 0)
                dgElements.CurrentCell = dgElements.Rows[dgElements.Rows.Count - 1].Cells[0];

            User.SendMessage(tbSearch.Handle, EM_SETCUEBANNER, 0, "Enter search criteria...");

            dgElements.Select();

            // With an empty search nothing is added to mSearchResults; this pass only colors rows,
            // grey for elements that already have a control and the window color for the rest.
            foreach (DataGridViewRow row in dgElements.Rows)
            {
                ElementData data = (dgElements.DataSource as BindingSource)?.List[row.Index] as ElementData;

                // update row color based on search result
                UpdateRowColor(string.Empty, row, data);
            }

            // Formatting each element's HTML is deferred to a background task;
            // LazyLoadElementAttributes posts the actual work back to the UI thread and enables
            // search afterwards.
            Task.Run(() =>
            {
                LazyLoadElementAttributes(items);
            });
        }

        private void dgElements_SelectionChanged(object sender, EventArgs e)
        {
            ElementData data = GetSelectedRowData();

            // Ignores a repeat of the current row and the moment when no row is selected.
            if (mSelectedElementData == data || data == null)
                return;

            try
            {
                // Moves the browser highlight from the previous element to the new one. The new
                // data is stored before HighlightElement, so even if highlighting fails the text
                // box still shows the new row.
                mSelectedElementData?.WebDesigner?.UnHighlightElement();
                mSelectedElementData = data;
                mSelectedElementData.WebDesigner.HighlightElement();
                UpdateButtons();
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, "Error highlighting element in SelectElementForm.");
                Diagnostic.PublishException(ex);

                var uiService = mTargetDesignerContainer.GetService<IUIService>(true);

                if (uiService != null)
                    uiService.ShowError("Error occurred selecting element.  The element may no longer exist on page.");
            }

            // Runs after the try/catch as well, so the element text and search highlight update
            // even when highlighting threw.
            rtbElement.SuspendLayout();

            try
            {
                rtbElement.Rtf = mSelectedElementData.RichText;
                UpdateHtmlHighlight();
                UpdateSearchResultsLabel();
            }
            finally
            {
                rtbElement.ResumeLayout();
            }
        }




        /// <summary>
        /// Both buttons depend on mSelectedElementData, so this runs only after a row has been
        /// selected.
        /// </summary>
        private void UpdateButtons()
        {
            // With the adapter's x-ray mode on, container toggling is disabled whatever the
            // element allows.
            bool xray = false;
            MatchControl mc = mSelectedElementData.Element.Control as MatchControl;

            if (mc != null)
                xray = mc.Adapter.EnableXrayVision;

            btnCreateContainer.Enabled = (mSelectedElementData.CanMakeContainer || mSelectedElementData.CanMakeNonContainer) && !xray;

            // Picks the label: no control and not a container shows "Create Container", a control
            // that is not a container shows the make-container verb, and any container shows the
            // make-non-container verb.
            if (string.IsNullOrWhiteSpace(mSelectedElementData.ControlName))
                btnCreateContainer.Text = mSelectedElementData.Container ? mMakeNonContainerText : mCreateContainerText;
            else
                btnCreateContainer.Text = mSelectedElementData.Container ? mMakeNonContainerText : mMakeContainerText;

            // A control can be created only for an element that has none yet.
            btnCreateControl.Enabled = string.IsNullOrWhiteSpace(mSelectedElementData.ControlName);
        }

        private delegate void SearchForTextDelegate(string searchText);
        private void Search(string text)
        {
            // Posting instead of calling directly lets the current TextChanged event finish; when
            // the queued call runs, SearchListAndElementAttributes compares against the box's
            // then-current text and abandons itself if the user has typed more.
            BeginInvoke(new SearchForTextDelegate(SearchProc), text);
        }


        /// <summary>
        /// Errors are logged and reported to the user through IUIService instead of escaping the
        /// message loop.
        /// </summary>
        private void SearchProc(string searchText)
        {
            try
            {
                SearchListAndElementAttributes(searchText);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, "Error searching for text in SelectElementForm");
                Diagnostic.PublishException(ex);

                var uiService = mTargetDesignerContainer.GetService<IUIService>(true);

                if (uiService != null)
                    uiService.ShowError("Encountered error during search.  See log for more details.");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; each fetch is posted to the UI thread, because
        /// EnsureTextFetched reads Element.OuterHtml.
        /// </summary>
        private void LazyLoadElementAttributes(List<ElementData> items)
        {
            foreach (var item in items)
            {
                BeginInvoke(new MethodInvoker(() =>
                {
                    item.EnsureTextFetched();
                }));
            }

            // Called once every fetch has been posted; EnableSearch then hops to the UI thread
            // itself.
            EnableSearch();
        }

        /// <summary>
        /// Re-posts itself through BeginInvoke when called off the UI thread, then enables the find
        /// panel on the UI thread.
        /// </summary>
        private void EnableSearch()
        {
            if (pnlFind.InvokeRequired)
            {
                pnlFind.BeginInvoke(new ThreadStart(EnableSearch));
            }
            else
            {
                pnlFind.Enabled = true;
            }
        }

        /// <summary>
        /// Searches data grid view and updates the search results list.
        /// </summary>
        /// <param name="searchText"></param>
        private void SearchListAndElementAttributes(string searchText)
        {
            // Rebuilt from scratch on every search; UpdateRowColor adds each matching row back.
            mSearchResults.Clear();

            foreach (DataGridViewRow row in dgElements.Rows)
            {
                ElementData data = (dgElements.DataSource as BindingSource)?.List[row.Index] as ElementData;

                // Checked once per row, so a search overtaken by newer typing stops partway and
                // leaves the rows it has not reached with their old colors.
                if (!searchText.Equals(tbSearch.Text, StringComparison.OrdinalIgnoreCase))
                    return; // cancel task if search text has changed

                // update row color based on search result
                UpdateRowColor(searchText, row, data);
            }

            // Label and highlight are refreshed only when the full pass completes.
            UpdateSearchResultsLabel();
            UpdateHtmlHighlight();
        }

        /// <summary>
        /// Only the UI thread calls this, since it touches grid rows and tbSearch. A match is any
        /// case-insensitive occurrence of searchText in the row's plain text; with an empty search
        /// box nothing matches and the row falls back to its control-based color.
        /// </summary>
        private void UpdateRowColor(string searchText, DataGridViewRow row, ElementData data)
        {
            // update row color based on search result
            if (tbSearch.Text.Length > 0 && data.PlainText.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                row.DefaultCellStyle.BackColor = mSearchMatchColor;
                mSearchResults.Add(data);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(data.ControlName))
                    row.DefaultCellStyle.BackColor = SystemColors.Window;
                else
                    row.DefaultCellStyle.BackColor = Color.LightGray;
            }
        }

        private delegate void ChangeSearchStatusVisibilityDelegate(bool visible);
        /// <summary>
        /// Uses the blocking Invoke when called from the background highlight task.
        /// </summary>
        private void ChangeSearchStatusVisibility(bool visible)
        {
            if (lblSearchStatus.InvokeRequired)
            {
                lblSearchStatus.Invoke(new ChangeSearchStatusVisibilityDelegate(ChangeSearchStatusVisibility), visible);
            }
            else
            {
                lblSearchStatus.Visible = visible;
            }
        }

        private delegate string GetSearchTextDelegate();
        /// <summary>
        /// Lets the background highlight task read the live search text by marshaling the read to
        /// the UI thread and waiting for it.
        /// </summary>
        private string GetSearchText()
        {
            if (tbSearch.InvokeRequired)
            {
                return (string)tbSearch.Invoke(new GetSearchTextDelegate(GetSearchText));
            }
            else
            {
                return tbSearch.Text;
            }
        }

        private delegate void UpdateRtfDelegate(string searchText);
        /// <summary>
        /// Called from the background highlight task; writes the finished RTF into the visible box
        /// on the UI thread.
        /// </summary>
        private void UpdateRtf(string rtf)
        {
            if (rtbElement.InvokeRequired)
            {
                rtbElement.Invoke(new UpdateRtfDelegate(UpdateRtf), rtf);
            }
            else
            {
                rtbElement.SuspendLayout();

                try
                {
                    rtbElement.Rtf = rtf;
                }
                finally
                {
                    rtbElement.ResumeLayout();
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. It loads the captured RTF into a private RichTextBox,
        /// repaints earlier highlights in the Control color, colors each match, and copies the
        /// resulting RTF back to rtbElement.
        /// </summary>
        private void UpdateHtmlHighlightProc(string searchText, string rtf)
        {
            using (RichTextBox rtb = new RichTextBox())
            {
                rtb.SuspendLayout();

                try
                {
                    // The "Updating search results" label shows only while there is text to
                    // highlight.
                    ChangeSearchStatusVisibility(!String.IsNullOrEmpty(searchText));

                    rtb.Rtf = rtf;
                    rtb.SelectionStart = 0;

                    // Skipped for empty text, where TextLength - 1 would be a negative selection
                    // length.
                    if (rtb.TextLength > 0)
                    {
                        rtb.SelectionLength = rtb.TextLength - 1;
                        rtb.SelectionBackColor = SystemColors.Control;
                        rtb.SelectionLength = 0;
                    }

                    // With no search text the cleared RTF is written back at once and no matches
                    // are painted.
                    if (string.IsNullOrEmpty(searchText))
                    {
                        UpdateRtf(rtb.Rtf);
                        return;
                    }


                    // find the starting points of all occurances of the search string
                    foreach (var index in GetAllIndexes(rtb.Text, searchText))
                    {
                        // Checks the live search box before each match; if it changed, the result
                        // is dropped without updating rtbElement and the newer search takes over.
                        if (!searchText.Equals(GetSearchText(), StringComparison.OrdinalIgnoreCase))
                            return; // cancel task if search text has changed

                        // Indexes come from rtb.Text, the plain text of the loaded RTF, so they
                        // line up with selection positions in the same box.
                        rtb.SelectionStart = index;
                        rtb.SelectionLength = searchText.Length;
                        rtb.SelectionBackColor = mSearchMatchColor;
                    }

                    rtb.SelectionStart = 0;
                    rtb.SelectionLength = 0;
                }
                finally
                {
                    rtb.ResumeLayout();
                }

                // Reached only when every match was painted; the cancel return above skips both
                // the write-back and hiding the status label.
                UpdateRtf(rtb.Rtf);
                ChangeSearchStatusVisibility(false);
            }
        }

        private static IEnumerable<int> GetAllIndexes(string source, string matchString)
        {
            // Escaped so the search text matches literally, ignoring case: "a.b" matches "a.b" or
            // "A.B", not "axb".
            // Matches do not overlap, so "aa" in "aaa" yields index 0 only.
            matchString = Regex.Escape(matchString);
            foreach (Match match in Regex.Matches(source, matchString, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant))
            {
                yield return match.Index;
            }
        }

        /// <summary>
        /// Result counter: an empty search box clears it; with 3 matches and the selected row being
        /// the second match it reads "2 of 3"; if the selected row is not a match, IndexOf gives -1
        /// and it reads "0 of 3".
        /// </summary>
        private void UpdateSearchResultsLabel()
        {
            if (string.IsNullOrWhiteSpace(tbSearch.Text))
            {
                lblSearchResults.Text = string.Empty;
                return;
            }

            if (mSearchResults.Count == 0)
            {
                lblSearchResults.Text = "0 of 0";
                return;
            }

            ElementData data = GetSelectedRowData();

            if (data == null)
            {
                lblSearchResults.Text = $"0 of {mSearchResults.Count}";
                return;
            }

            var currPosition = mSearchResults.IndexOf(data);

            lblSearchResults.Text = $"{currPosition + 1} of {mSearchResults.Count}";
        }

        private void UpdateHtmlHighlight()
        {
            // capture these before making async call so that we avoid thread synchronization issues
            var searchText = tbSearch.Text;
            // Without a selected row this is the box's current content; the highlight task works
            // on this copy.
            var rtf = rtbElement.Rtf;

            Task.Run(() =>
            {
                UpdateHtmlHighlightProc(searchText, rtf);
            });
        }

        private void btnPrevious_Click(object sender, EventArgs e)
        {
            SearchPrevious();
        }

        private void btnNext_Click(object sender, EventArgs e)
        {
            SearchNext();
        }

        /// <summary>
        /// Wraps around: with 5 rows and row 1 selected it scans rows 2 to 4, then rows 0 and 1;
        /// with row 4 selected the start of 5 resets to 0.
        /// </summary>
        private void SearchNext()
        {
            if (mSearchResults.Count < 2)
            {
                // if we have 0 or 1 results then do nothing
                return;
            }

            // With no row selected the scan starts at the top.
            int row = 0;

            // if a row is selected then start on the next row down
            if (dgElements.SelectedRows.Count > 0)
            {
                row = dgElements.SelectedRows[0].Index + 1;
            }

            // loop forward from selected row to end of grid
            if (row >= dgElements.Rows.Count)
                row = 0;

            // Membership is checked by reference against mSearchResults; setting CurrentCell moves
            // the selection, which fires dgElements_SelectionChanged.
            for (int i = row; i < dgElements.Rows.Count; i++)
            {
                ElementData data = (dgElements.DataSource as BindingSource)?.List[i] as ElementData;

                if (mSearchResults.Contains(data))
                {
                    dgElements.CurrentCell = dgElements.Rows[i].Cells[0];
                    return;
                }
            }

            // loop from beginning of grid to selected row
            for (int i = 0; i < row; i++)
            {
                ElementData data = (dgElements.DataSource as BindingSource)?.List[i] as ElementData;

                if (mSearchResults.Contains(data))
                {
                    dgElements.CurrentCell = dgElements.Rows[i].Cells[0];
                    return;
                }
            }
        }

        /// <summary>
        /// Mirror of SearchNext: with 5 rows and row 0 selected the start of -1 wraps to row 4;
        /// with row 2 selected it scans rows 1 and 0, then rows 4 and 3.
        /// </summary>
        private void SearchPrevious()
        {
            if (mSearchResults.Count < 2)
            {
                // if we have 0 or 1 results then do nothing
                return;
            }

            // With no row selected the scan starts at the bottom.
            int row = dgElements.Rows.Count - 1;

            if (dgElements.SelectedRows.Count > 0)
            {
                row = dgElements.SelectedRows[0].Index - 1;
            }

            if (row < 0)
                row = dgElements.Rows.Count - 1;

            // loop backward from selected row to beginning of grid
            for (int i = row; i >= 0; i--)
            {
                ElementData data = (dgElements.DataSource as BindingSource)?.List[i] as ElementData;

                if (mSearchResults.Contains(data))
                {
                    dgElements.CurrentCell = dgElements.Rows[i].Cells[0];
                    return;
                }
            }

            // loop backward from end of grid to selected row
            for (int i = dgElements.Rows.Count - 1; i > row; i--)
            {
                ElementData data = (dgElements.DataSource as BindingSource)?.List[i] as ElementData;

                if (mSearchResults.Contains(data))
                {
                    dgElements.CurrentCell = dgElements.Rows[i].Cells[0];
                    return;
                }
            }
        }
        /// <summary>
        /// Fires on every keystroke; Search only queues the work.
        /// </summary>
        private void tbSearch_TextChanged(object sender, EventArgs e)
        {
            Search(tbSearch.Text);
        }

        /// <summary>
        /// Toggles container status for the selected row; MakeContainer creates a control first
        /// when the element has none.
        /// </summary>
        private void btnCreateContainer_Click(object sender, EventArgs e)
        {
            if (!mSelectedElementData.Container)
                mSelectedElementData.MakeContainer();
            else
                mSelectedElementData.MakeNonContainer();

            // Refreshes the button label, since Container has just flipped.
            UpdateButtons();
        }

        /// <summary>
        /// Enabled only while the selected element has no control name, see UpdateButtons.
        /// </summary>
        private void btnCreateControl_Click(object sender, EventArgs e)
        {
            mSelectedElementData.CreateControl();
            mElementTargetsCreated.Add(mSelectedElementData.Element);

            // update related row colors
            UpdateRowColor(string.Empty, GetDataGridViewRow(mSelectedElementData), mSelectedElementData);
            var models = (dgElements.DataSource as BindingSource)?.List as BindingList<ElementData>;
            // Walks up the ancestors and refreshes any row whose stored ControlName differs from
            // its element's current control name. If an ancestor has no row, parentData is null,
            // both sides of the comparison are null, and parent becomes null, ending the walk.
            var parent = mSelectedElementData.Element.ParentElement;
            while (parent != null)
            {
                var parentData = models?.FirstOrDefault(element => element.Element == parent);
                if (parentData?.ControlName != parentData?.Element.Control?.Name)
                {
                    parentData.UpdateControlName();
                    UpdateRowColor(string.Empty, GetDataGridViewRow(parentData), parentData);
                }
                parent = parentData?.Element.ParentElement;
            }

            UpdateButtons();
        }

        /// <summary>
        /// F3 searches forward and Shift+F3 backward, but only while the search box has focus.
        /// </summary>
        private void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F3)
            {
                // find prev if shift key pressed
                if (e.Shift)
                    SearchPrevious();
                else
                    SearchNext();
            }
        }

        /// <summary>
        /// Grid rows map one-to-one to the binding list, so the row index is used directly as the
        /// list index.
        /// </summary>
        private ElementData GetSelectedRowData()
        {
            int row = SelectedRowIndex;

            if (row < 0)
                return null;

            return (dgElements.DataSource as BindingSource)?.List[row] as ElementData;
        }

        private int SelectedRowIndex
        {
            get
            {
                // -1 when nothing is selected; MultiSelect is off, so there is at most one
                // selected row.
                if (dgElements.SelectedRows.Count == 0)
                    return -1;

                return dgElements.SelectedRows[0].Index;
            }
        }

        /// <summary>
        /// Linear scan comparing by reference; null when the data is not in the grid.
        /// </summary>
        private DataGridViewRow GetDataGridViewRow(ElementData data)
        {
            foreach (DataGridViewRow row in dgElements.Rows)
            {
                ElementData element = (dgElements.DataSource as BindingSource)?.List[row.Index] as ElementData;

                if (element == data)
                    return row;
            }

            return null;
        }

        /// <summary>
        /// Hides the grid and shows the selected element's full OuterHtml; navigation controls are
        /// hidden because the grid rows they move between are no longer visible.
        /// </summary>
        private void btnExpandHtml_Click(object sender, EventArgs e)
        {
            // remove data grid view
            scMain.Panel1Collapsed = true;
            scMain.Panel1.Hide();

            btnCollapseHtml.Show();
            btnExpandHtml.Hide();

            // hide search related controls
            btnNext.Visible = false;
            btnPrevious.Visible = false;
            lblSearchResults.Visible = false;
            ChangeSearchStatusVisibility(false);

            // display formatted outerHtml
            ElementData data = GetSelectedRowData();

            if (data == null)
                return;

            rtbElement.SuspendLayout();
            Cursor = Cursors.WaitCursor;

            try
            {
                rtbElement.Text = "Loading...";
                // Formats the full OuterHtml on the UI thread, so the wait cursor stays up until
                // formatting finishes.
                rtbElement.Rtf = WebControlDesignerHelper.FormatHtmlAsRichText(data.Element.OuterHtml, false, mHtmlColorProfile);
            }
            finally
            {
                rtbElement.ResumeLayout();
                Cursor = Cursors.Default;
            }

            // Re-runs the search so match highlighting is repainted on the newly loaded full text.
            if (pnlFind.Visible)
                Search(tbSearch.Text);
        }

        /// <summary>
        /// Restores the grid and the abbreviated text, then repaints search matches on it.
        /// </summary>
        private void btnCollapseHtml_Click(object sender, EventArgs e)
        {
            scMain.Panel1.Show();
            scMain.Panel1Collapsed = false;

            btnCollapseHtml.Hide();
            btnExpandHtml.Show();

            // show search related controls
            btnNext.Visible = true;
            btnPrevious.Visible = true;
            lblSearchResults.Visible = true;
            ChangeSearchStatusVisibility(false);

            // display abbreviated outerHtml
            ElementData data = GetSelectedRowData();

            if (data == null)
                return;

            rtbElement.SuspendLayout();

            try
            {
                rtbElement.Rtf = data.RichText;
                UpdateHtmlHighlight();
            }
            finally
            {
                rtbElement.ResumeLayout();
            }
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            rtbElement.Copy();
        }

        /// <summary>
        /// Clears the browser highlight left by dgElements_SelectionChanged; failures are only
        /// logged so closing is never blocked.
        /// </summary>
        private void SelectElementForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // unhighlight element in browser
                ElementData data = GetSelectedRowData();
                data?.WebDesigner?.UnHighlightElement();
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, "Error occurred closing SelectElementForm.");
                Diagnostic.PublishException(ex);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);

            dgElements.Focus();
        }

        /// <summary>
        /// Ctrl+F shows the find panel and focuses its box; the key is still passed on to the base
        /// handler. The panel stays disabled until LazyLoadElementAttributes finishes.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.Control | Keys.F))
            {
                // show find if ctrl+f pressed
                pnlFind.Visible = true;
                tbSearch.Focus();
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Binding row for one element: grid columns read Level, Container, Tag, Id, Class and
        /// ControlName, and the form uses it to create controls and change container status.
        /// Formatted text is produced once and cached.
        /// </summary>
        private class ElementData : INotifyPropertyChanged
        {
            private string mPlainText;
            private string mRichText;

            public ICommonWebTarget Element { get; private set; }

            public ITargetDesigner Designer { get; private set; }

            public IWebTargetDesigner WebDesigner { get; private set; }

            /// <summary>
            /// Abbreviated formatting of the element's HTML, the form shown when the view is
            /// collapsed.
            /// </summary>
            public string RichText
            {
                get
                {
                    EnsureTextFetched();
                    return mRichText;
                }
            }

            public string PlainText
            {
                get
                {
                    EnsureTextFetched();
                    return mPlainText;
                }
            }

            public int Level { get; set; }

            /// <summary>
            /// Computed on each read rather than stored, so it reflects the control's state after
            /// MakeContainer or MakeNonContainer.
            /// </summary>
            public bool Container
            {
                get { return IsContainer(); }
            }

            public string Tag { get; }

            public string Id { get; }

            public string Class { get; }

            public string ControlName { get; private set; }

            /// <summary>
            /// True only for a non-container whose hierarchy control reports it is not a container
            /// and allows that to change; unknown or failed lookups give false.
            /// </summary>
            public bool CanMakeContainer
            {
                get
                {
                    if (Container)
                        return false;

                    bool result, isContainer, canModifyIsContainer;

                    result = GetControlContainerInfo(out isContainer, out canModifyIsContainer);

                    if (result && !isContainer && canModifyIsContainer)
                        return true;

                    return false;
                }
            }

            /// <summary>
            /// Counterpart of CanMakeContainer: true only for a container whose hierarchy control
            /// is a container and allows that to change.
            /// </summary>
            public bool CanMakeNonContainer
            {
                get
                {
                    if (!Container)
                        return false;

                    bool result, isContainer, canModifyIsContainer;

                    result = GetControlContainerInfo(out isContainer, out canModifyIsContainer);

                    if (result && isContainer && canModifyIsContainer)
                        return true;

                    return false;
                }
            }

            public void CreateControl()
            {
                // The designer creates the control; if it is a hierarchy control that is already a
                // container, the element is also registered as a container through the helper.
                IControl control = Designer.CreateControl(null);

                IHierarchyControl hc = control as IHierarchyControl;
                if (hc != null && hc.IsContainer)
                {
                    WebControlDesignerHelper.MakeContainer(Element, DesignerContainer);
                }

                ControlName = control.Name;
                // Raises PropertyChanged so the bound grid cell shows the new name.
                NotifyPropertyChanged("ControlName");
            }

            public void MakeContainer()
            {
                if (Element.Control == null)
                    CreateControl();

                WebControlDesignerHelper.MakeContainer(Element, DesignerContainer);
                NotifyPropertyChanged("Container");
            }

            public void MakeNonContainer()
            {
                WebControlDesignerHelper.MakeNonContainer(Element, DesignerContainer);
                NotifyPropertyChanged("Container");
            }


            /// <summary>
            /// Resyncs ControlName with the element's current control, using an empty string when
            /// there is none; raises the change only when the name differs.
            /// </summary>
            public void UpdateControlName()
            {
                var currentName = Element.Control != null ? Element.Control.Name : "";
                if (currentName != ControlName)
                {
                    ControlName = currentName;
                    NotifyPropertyChanged("ControlName");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            private void NotifyPropertyChanged(string p)
            {
                var handle = PropertyChanged;

                if (handle != null)
                {
                    handle(this, new PropertyChangedEventArgs(p));
                }
            }

            public void EnsureTextFetched()
            {
                // Locks on the instance so two threads never format the same element at once; both
                // fields are filled by one call, so either being null means nothing has been
                // fetched yet.
                lock (this)
                {
                    if (null == mPlainText || null == mRichText)
                    {
                        mRichText = WebControlDesignerHelper.FormatHtmlAsRichText(Element.OuterHtml, true, mHtmlColorProfile, out mPlainText);
                    }
                }
            }

            private ITargetDesignerContainer DesignerContainer { get; set; }

            public ElementData(ICommonWebTarget element, ITargetDesignerContainer targetDesignerContainer)
            {
                if (element == null)
                    throw new ArgumentNullException(nameof(element));

                if (targetDesignerContainer == null)
                    throw new ArgumentNullException(nameof(targetDesignerContainer));

                // GetDesigner is called twice: once for the general designer and once for the
                // web-specific one; each must be non-null or construction fails.
                Designer = targetDesignerContainer.GetDesigner(element);

                if (Designer == null)
                    throw new ApplicationException("Could not get designer for element");

                WebDesigner = targetDesignerContainer.GetDesigner(element) as IWebTargetDesigner;

                if (WebDesigner == null)
                    throw new ApplicationException("Could not get designer for element");

                DesignerContainer = targetDesignerContainer;
                // The tag name is shown in angle brackets, so "div" appears as "<div>".
                Tag = "<" + element.TagName + ">";

                string result;
                element.GetId(out result);
                Id = result;

                element.GetClass(out result);
                Class = result;

                // Empty string, not null, when there is no control; UpdateButtons and
                // UpdateRowColor treat that as no control.
                var controlName = element.Control != null ? element.Control.Name : "";
                ControlName = controlName;

                Element = element;
            }

            /// <summary>
            /// Order of precedence: a control flagged TreatAsNonContainer is never a container;
            /// otherwise the hierarchy control's answer wins when one is available; otherwise the
            /// element's own IsContainer decides.
            /// </summary>
            private bool IsContainer()
            {
                // determine if this element allows container child elements
                bool result, isContainer, canModifyIsContainer;
                result = GetControlContainerInfo(out isContainer, out canModifyIsContainer);

                if (Element.Control != null && Element.Control.TreatAsNonContainer)
                {
                    return false;
                }

                if (result && isContainer)
                {
                    return true;
                }

                return Element.IsContainer;
            }

            /// <summary>
            /// Returns true only when hierarchy-control information was found. Without a control it
            /// builds a throwaway instance of the designer's control type to ask it, and disposes
            /// that instance afterwards.
            /// </summary>
            private bool GetControlContainerInfo(out bool isContainer, out bool canModifyIsContainer)
            {
                isContainer = false;
                canModifyIsContainer = false;

                if (Element.Control == null)
                {
                    // try to create a design time instance of the control to determine if
                    // this element allows container child elements
                    Type ctrlType = Designer.GetControlType();

                    if (typeof(IHierarchyControl).IsAssignableFrom(ctrlType))
                    {
                        try
                        {
                            object instance = Activator.CreateInstance(ctrlType);

                            using (instance as IDisposable)
                            {
                                IHierarchyControl hc = instance as IHierarchyControl;
                                if (hc != null)
                                {
                                    var adapter = Element.Site.GetService(typeof(IAdapter)) as IAdapter;
                                    // In x-ray mode container status is reported as not
                                    // modifiable.
                                    if (adapter.EnableXrayVision)
                                    {
                                        canModifyIsContainer = false;
                                    }
                                    else
                                    {
                                        canModifyIsContainer = hc.CanModifyIsContainer;
                                    }
                                    isContainer = hc.IsContainer;

                                    // Any exception while creating or querying the temporary
                                    // instance is swallowed and leads to the false return below.
                                    return true;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    // With an existing control its own hierarchy settings are read directly, and
                    // x-ray mode is not consulted here.
                    IHierarchyControl hc = Element.Control as IHierarchyControl;
                    if (hc != null)
                    {
                        isContainer = hc.IsContainer;
                        canModifyIsContainer = hc.CanModifyIsContainer;

                        return true;
                    }
                }

                return false;
            }

        }


    }
}
