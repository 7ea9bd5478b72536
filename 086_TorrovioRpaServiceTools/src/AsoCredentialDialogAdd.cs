/*
 * Runs a modal dialog that collects rows of new application credentials in a grid and merges them
 * into a caller's dictionary of credential groups. The static Show method reopens the dialog in a
 * loop. After each OK it drops empty rows, requires an AppKey on every row, rejects duplicate
 * keys, and requires matching credentials within a group; each failure goes to the caller's
 * callback before the dialog is shown again. A passing set is merged by UpdatedApplications, and
 * the rows' passwords are then disposed. OnLoad sizes columns from cell text and sizes the form to
 * its rows within fixed limits, and labels are drawn directly in OnPaint rather than shown as
 * controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security;
using System.Windows.Forms;
using Torrovio.RpaService.Common;

namespace Torrovio.RpaService.Tools
{
    /// <summary>
    /// Only Show can create this form, because the constructor is private; Show owns it and
    /// disposes it when its loop ends.
    /// </summary>
    public class AsoCredentialDialogAdd : Form
    {
        /*
         * This screen lets the user enter a set of new credentials.
         */

        private const int MAX_GRID_WIDTH = 1070;
        /// <summary>
        /// MAX_GRID_WIDTH caps the summed column widths in SizeColumnsToFitData, and
        /// MAX_FORM_HEIGHT caps the height set in SizeFormToFit; beyond these the grid fills its
        /// columns or scrolls instead of the form growing.
        /// </summary>
        private const int MAX_FORM_HEIGHT = 410;

        /// <summary>
        /// These names are matched case-insensitively against each column's DataPropertyName by
        /// GetColumn, so they must stay equal to the property names the designer columns bind to.
        /// </summary>
        private const string DOMAIN_PROPERTY = nameof(AsoNewApp.Domain);
        private const string APP_KEY_PROPERTY = nameof(AsoNewApp.AppKey);
        private const string LOADED_APPS_PROPERTY = "LoadedApplications";
        private const string PASSWORD_PROPERTY = nameof(AsoNewApp.Password);

        /// <summary>
        /// Replaces the header text set in InitializeComponent when the constructor runs.
        /// </summary>
        private const string DEFAULT_HEADER_TEXT = "Enter New Application Credentials:";

        /// <summary>
        /// Holds one entry per grid row; Show reads it after each ShowDialog returns, and
        /// CheckUserInput removes entries from it.
        /// </summary>
        private readonly BindingList<AsoNewApp> mNewAppList;
        /// <summary>
        /// Keyed by group name, or by AppKey for ungrouped entries; it may be null, in which case
        /// UpdatedApplications starts from an empty dictionary.
        /// </summary>
        private readonly Dictionary<string, AsoCredentials> mExistingCreds;

        /// <summary>
        /// The distance from the grid's bottom to the form's bottom, measured once in OnLoad and
        /// added back by SizeFormToFit so the buttons keep their space below the grid.
        /// </summary>
        private int mButtonAreaHeight;

        /// <summary>
        /// Set only at the end of OnLoad, so row-height changes during loading do not resize the
        /// form before mButtonAreaHeight is known.
        /// </summary>
        private bool mIsLoaded;

        private IContainer components;
        private BindingSource credentialGroupBindingSource;
        private BindingSource bindingSource;
        private Button btnOk;
        private Button btnCancel;
        private DataGridView gridNewApps;
        private Label labelEnterCredentials;
        private CheckBox cbWrapText;
        private Label labelWrapText;
        private BindingSource asoNewAppBindingSource;
        private DataGridViewTextBoxColumn groupDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn appKeyDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn categoryDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn domainDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn userNameDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn passwordDataGridViewTextBoxColumn;

        /// <summary>
        /// InitializeComponent must run first, because the handlers and the data source below
        /// attach to controls it creates.
        /// </summary>
        private AsoCredentialDialogAdd(Dictionary<string, AsoCredentials> existingCredsByGroup)
        {
            InitializeComponent();

            // --- Hook up event handlers ---
            Shown += CredentialDialog_Shown;
            Activated += CredentialDialog_Activated;
            gridNewApps.EditingControlShowing += GridNewApps_EditingControlShowing;
            gridNewApps.CellFormatting += GridNewApps_CellFormatting;
            gridNewApps.RowHeightChanged += GridCredentials_RowHeightChanged;

            labelEnterCredentials.Text = DEFAULT_HEADER_TEXT;

            // --- Set databinding ---
            mExistingCreds = existingCredsByGroup;
            mNewAppList = new BindingList<AsoNewApp>();
            // Binding to the list replaces the designer's binding source; since
            // AutoGenerateColumns is false, the designer columns bind by DataPropertyName, and
            // rows typed into the grid's new-row line become AsoNewApp entries in this list.
            gridNewApps.DataSource = mNewAppList;

            //Hide the label controls, their text is drawn in OnPaint
            foreach (Label label in Controls.OfType<Label>())
            {
                // OnPaint draws every label's text at the label's position, so hiding the controls
                // leaves only that painted text on screen.
                label.Visible = false;
            }
        }

        /// <summary>
        /// Builds the merged result. Each row becomes a CredentialApplication that is added to the
        /// group named by Group, or to an entry named after its AppKey when Group is blank.
        /// Example: with an existing "Mail" group, the row (Mail, A1, domain D) adds A1 to Mail and
        /// overwrites Mail's domain, user and password. The row (blank, B) creates a new entry
        /// named and keyed "B". The result contains every existing group as well as the new ones.
        /// </summary>
        private List<AsoCredentials> UpdatedApplications
        {
            get
            {
                // No copy of the dictionary is made, so every addition and overwrite below is made
                // in the dictionary the caller passed to Show.
                Dictionary<string, AsoCredentials> updatedCredsByGroup = this.mExistingCreds ?? new Dictionary<string, AsoCredentials>();
                foreach (var newApp in mNewAppList)
                {
                    // RequiresDomain is set only by whether a domain was typed on this row; Loaded
                    // is always true for added applications.
                    var newAppItem = new CredentialApplication()
                    {
                        Name = newApp.AppKey,
                        Category = newApp.Category,
                        RequiresDomain = !string.IsNullOrWhiteSpace(newApp.Domain),
                        Loaded = true
                    };

                    // An ungrouped row's entry is named after its AppKey, so such a row joins an
                    // existing entry of that name rather than replacing it.
                    string groupName = string.IsNullOrWhiteSpace(newApp.Group) ? newApp.AppKey : newApp.Group;
                    // A matching group keeps its earlier applications, but its domain, user name
                    // and password are replaced by this row's values; when several rows share a
                    // group, the last row's values are the ones kept.
                    if (updatedCredsByGroup.ContainsKey(groupName))
                    {
                        // Update existing group
                        var updatedCreds = updatedCredsByGroup[groupName];
                        updatedCreds.Applications.Add(newAppItem);
                        updatedCreds.Domain = newApp.Domain;
                        updatedCreds.UserName = newApp.UserName;
                        // The password is copied because Show disposes each row's SecureString
                        // right after reading this property; a null password stays null.
                        updatedCreds.Password = newApp.Password?.Copy();
                        // Local time, stamped on both new and updated groups.
                        updatedCreds.DatePasswordChanged = DateTime.Now;
                    }
                    else
                    {
                        // Add new group
                        var credsItem = new AsoCredentials()
                        {
                            Name = string.IsNullOrWhiteSpace(newApp.Group) ? newApp.AppKey : newApp.Group,
                            Domain = newApp.Domain,
                            UserName = newApp.UserName,
                            Password = newApp.Password?.Copy(),
                            Applications = new System.Collections.ObjectModel.Collection<CredentialApplication>()
                                { newAppItem },
                            DatePasswordChanged = DateTime.Now
                        };
                        // An ungrouped row is keyed by its AppKey.
                        updatedCredsByGroup[credsItem.Name] = credsItem;
                    }
                }

                // Values come out in the dictionary's own enumeration order, not in row order.
                return updatedCredsByGroup.Values.ToList();
            }
        }

        /// <summary>
        /// When the form has no border, client-area hit tests are reported as caption hits, so
        /// dragging anywhere on the empty client area moves the window. With the FixedDialog style
        /// set in InitializeComponent, the method returns after the base handling.
        /// </summary>
        protected override void WndProc(ref Message message)
        {
            // The base call must come first, because the check below inspects the hit-test result
            // that the default handling writes into message.Result.
            base.WndProc(ref message);
            
            if (FormBorderStyle != FormBorderStyle.None)
            {
                return;
            }
            
            if (message.Msg == InteropHelper.User32.WM_NCHITTEST)
            {
                if ((int) message.Result == InteropHelper.User32.HTCLIENT)
                {
                    message.Result = new IntPtr(InteropHelper.User32.HTCAPTION);
                }
            }
        }

        /// <summary>
        /// The hidden labels' text appears only through this method, drawn unclipped at each
        /// label's top-left corner in its font and color. base.OnPaint is not called, so handlers
        /// attached to this form's Paint event are not raised.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            foreach (Label label in Controls.OfType<Label>())
            {
                e.Graphics.DrawString(label.Text, label.Font, new SolidBrush(label.ForeColor), new PointF(label.Left, label.Top));
            }
        }

        /// <summary>
        /// The steps run in a set order. Columns are widened to their data, then styling is
        /// applied, and Update repaints so that positions are current. The button area is measured
        /// after that and before any resizing, because both sizing methods rely on the layout as it
        /// stands. The form is then sized and made topmost.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            StyleHelper.SizeGridColumnsToFit(gridNewApps);

            base.OnLoad(e);
            StyleHelper.Style(this);
            Update();

            mButtonAreaHeight = Height - gridNewApps.Bottom;
            SizeColumnsToFitData();

            SizeFormToFit();
            SetTopMost();

            // Start editing the first row
            if (gridNewApps.RowCount > 0)
            {
                DataGridViewColumn firstEditableColumn = GetFirstEditableColumn();
                if (firstEditableColumn != null)
                {
                    gridNewApps.CurrentCell = gridNewApps.Rows[0].Cells[firstEditableColumn.Index];
                }
            }

            InteropHelper.User32.BringWindowToTop(Handle);
            InteropHelper.User32.SetForegroundWindow(Handle);
            // Set last, so only row-height changes after loading trigger SizeFormToFit.
            mIsLoaded = true;
        }

        /// <summary>
        /// Pairs with StyleHelper.Style in OnLoad.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            StyleHelper.StopStyling(this);
            base.OnClosed(e);
        }

        /// <summary>
        /// Outcomes: a non-OK close sets cancelClicked. OK with no rows leaves cancelClicked false
        /// and newValues null. OK with passing rows returns the merged groups. Any failed check
        /// calls errorCallback, which must then be non-null, and shows the dialog again with the
        /// rows kept. The empty-list test runs before empty rows are removed, so a list holding
        /// only blank rows passes every check and returns the existing groups unchanged.
        /// </summary>
        public static void Show(Dictionary<string, AsoCredentials> existingCredsByGroup, out bool cancelClicked, out List<AsoCredentials> newValues, Action<string> errorCallback)
        {
            cancelClicked = false;
            newValues = null;

            using (var dialog = new AsoCredentialDialogAdd(existingCredsByGroup))
            {
                while (true)
                {
                    var result = dialog.ShowDialog();
                    if (result != DialogResult.OK)
                    {
                        cancelClicked = true;
                        break;
                    }

                    if (dialog.mNewAppList.Count == 0)
                    {
                        // No new apps added, basically the same as cancel
                        break;
                    }

                    List<string> inputErrors;
                    // CheckUserInput must run first, because it removes empty rows and clears
                    // blank groups, which the later checks rely on.
                    if (!dialog.CheckUserInput(out inputErrors))
                    {
                        string message = "The following fields are required:";
                        foreach (string error in inputErrors)
                        {
                            message += $"\n    {error}";
                        }
                        errorCallback(message);
                        continue;
                    }

                    Dictionary<string, List<string>> dupKeysByGroup;
                    List<string> dupKeysNoGroup;
                    // Example message: dupKeysByGroup {"G": ["K"]} and dupKeysNoGroup ["X"] give
                    // the group header, then "G  -  'K' ", a blank line, then the ungrouped header
                    // and "'X'".
                    if (!dialog.CheckDuplicateAppKeys(out dupKeysByGroup, out dupKeysNoGroup))
                    {
                        string message = String.Empty;
                        if (dupKeysByGroup.Count > 0)
                        {
                            message += "The following groups have duplicate AppKeys:";
                            foreach (var groupDups in dupKeysByGroup)
                            {
                                message += $"\n    {groupDups.Key}  -  ";
                                foreach (string dup in groupDups.Value)
                                {
                                    message += $"'{dup}' ";
                                }
                            }

                            message += "\n\n";
                        }

                        if (dupKeysNoGroup.Count > 0)
                        {
                            message += $"The following AppKeys without group are duplicates:";
                            foreach (string dup in dupKeysNoGroup)
                            {
                                message += $"\n    '{dup}'";
                            }
                        }

                        errorCallback(message);
                        continue;
                    }

                    List<string> inconsistentGroups;
                    if (!dialog.CheckGroupCredsConsistency(out inconsistentGroups))
                    {
                        string message = "Please make sure applications in the same group have the same credentials.\nThe following groups have unmatching credentials:";
                        foreach (string group in inconsistentGroups)
                        {
                            message += $"\n    '{group}'";
                        }
                        errorCallback(message);
                        continue;
                    }

                    // No error, close the dialog and return value
                    newValues = dialog.UpdatedApplications;

                    //Dispose the changed password
                    foreach (AsoNewApp newApp in dialog.mNewAppList)
                    {
                        newApp.Dispose();
                    }
                    break;
                }
            }
        }

        #region Event Handlers
        /// <summary>
        /// Sizes again once the form is visible, since row heights can change after the first
        /// display.
        /// </summary>
        private void CredentialDialog_Shown(object sender, EventArgs e)
        {
            SizeFormToFit();
            SetTopMost();
        }

        /// <summary>
        /// Reasserts the topmost z-order each time the dialog is activated.
        /// </summary>
        private void CredentialDialog_Activated(object sender, EventArgs e)
        {
            SetTopMost();
        }
        /// <summary>
        /// Only the mask reaches the screen: the shown text becomes one password character per
        /// character of the SecureString, so a 6-character password displays as 6 masks. IsColumn
        /// scans the columns on every formatted cell.
        /// </summary>
        private void GridNewApps_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (IsColumn(e.ColumnIndex, PASSWORD_PROPERTY) && e.Value != null)
            {
                e.Value = new string(GetPasswordChar(), ((SecureString)e.Value).Length);
            }
        }

        /// <summary>
        /// Row heights change with AllCells row autosizing, for example when text is typed or
        /// wrapping is toggled; the form then grows or shrinks to match.
        /// </summary>
        private void GridCredentials_RowHeightChanged(object sender, DataGridViewRowEventArgs e)
        {
            if (!this.mIsLoaded)
            {
                return;
            }
            SizeFormToFit();
        }

        /// <summary>
        /// The grid can reuse one editing TextBox across columns, so the mask is cleared on every
        /// edit and set again only when the current cell is in the password column.
        /// </summary>
        private void GridNewApps_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            if (gridNewApps.CurrentCell == null)
            {
                return;
            }

            var textBox = e.Control as TextBox;
            if (textBox == null)
            {
                return;
            }

            textBox.PasswordChar = '\0';
            DataGridViewColumn passwordColumn = GetColumn(PASSWORD_PROPERTY);
            if (passwordColumn == null)
            {
                return;
            }

            if (gridNewApps.CurrentCell.ColumnIndex != passwordColumn.Index)
            {
                return;
            }

            textBox.PasswordChar = GetPasswordChar();
        }

        /// <summary>
        /// Paints only row-header cells: the column index -1 with a data row index. It draws the
        /// value left-aligned and vertically centered, and Handled stops the default painting.
        /// </summary>
        private void GridNewApps_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.ColumnIndex != -1)
            {
                return;
            }

            if (e.RowIndex < 0)
            {
                return;
            }

            e.PaintBackground(e.CellBounds, true);
            
            // 'e.left() + 2' and 'width() - 2' are to match the padding above
            Rectangle paintRect = new Rectangle(e.CellBounds.X + 2, e.CellBounds.Y, e.CellBounds.Width - 2, e.CellBounds.Height);
            using (SolidBrush headerTextBrush = new SolidBrush(e.CellStyle.ForeColor))
            {
                StringFormat stringFormat = new StringFormat();
                stringFormat.Alignment = StringAlignment.Near;
                stringFormat.LineAlignment = StringAlignment.Center;

                e.Graphics.DrawString(e.Value?.ToString() ?? string.Empty, e.CellStyle.Font, headerTextBrush, paintRect, stringFormat);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Entering a password cell clears it, so the user retypes the whole password rather than
        /// editing masked text.
        /// </summary>
        private void GridNewApps_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            DataGridViewColumn passwordColumn = GetColumn(PASSWORD_PROPERTY);
            if (gridNewApps.CurrentCell.OwningColumn == passwordColumn)
            {
                gridNewApps.CurrentCell.Value = string.Empty;
            }
        }

        /// <summary>
        /// With AllCells row autosizing, changing the wrap mode changes row heights, which in turn
        /// fires GridCredentials_RowHeightChanged and resizes the form.
        /// </summary>
        private void CbWrapText_CheckedChanged(object sender, EventArgs e)
        {
            var wrapMode = cbWrapText.Checked ? DataGridViewTriState.True : DataGridViewTriState.False;
            foreach (DataGridViewColumn column in gridNewApps.Columns)
            {
                column.DefaultCellStyle.WrapMode = wrapMode;
            }
        }
        #endregion
        
        #region Input Validation
        /// <summary>
        /// Validates the user inputs currently entered in the dialog box. Checks for missing required inputs and creates
        /// a list of human-readable error messages for any problems encountered with the current state of the form.
        /// </summary>
        /// <param name="errorFields">The list of strings indicating the error description encountered during the checking process.</param>
        /// <returns>
        /// A value indicating whether all the required fields in the form are sufficiently filled out.
        /// </returns>
        private bool CheckUserInput(out List<string> errorFields)
        {
            // Walks the rows from last to first so RemoveAt does not shift rows not yet visited.
            // Row numbers are counted before lower empty rows are removed: with rows [empty,
            // missing key], "Row 2" is reported and row 0 is then removed. Reverse puts the errors
            // in top-to-bottom order.
            errorFields = new List<string>();

            // Remove all empty rows and check for missing inputs
            for (int rowIndex = mNewAppList.Count - 1; rowIndex >= 0; rowIndex--)
            {
                if (mNewAppList[rowIndex].IsEmpty())
                {
                    // Remove row if it's empty
                    mNewAppList.RemoveAt(rowIndex);
                    continue;
                }

                if (string.IsNullOrWhiteSpace(mNewAppList[rowIndex].Group))
                {
                    // A blank group is stored as null so that the row counts as ungrouped from
                    // here on.
                    mNewAppList[rowIndex].Group = null;
                }

                if (string.IsNullOrWhiteSpace(mNewAppList[rowIndex].AppKey))
                {
                    errorFields.Add($"{APP_KEY_PROPERTY} - Row {rowIndex + 1}");
                    continue;
                }
            }

            errorFields.Reverse();
            return errorFields.Count == 0;
        }

        /// <summary>
        /// Checks for app key duplicates in the same group. Duplicate app keys with the same group are not supported.
        /// Duplicate keys are not allowed if they don't have a group.
        /// </summary>
        /// <param name="dupKeysByGroup">Dictionary of group name and a list of app key string. Every group maybe have multiple app keys.</param>
        /// <param name="dupKeysNoGroup">List of app key strings without group. Every key must be unique.</param>
        /// <returns>
        /// A value indicating whether there are any duplicate app keys. True if there are no duplicates, false otherwise.
        /// </returns>
        private bool CheckDuplicateAppKeys(out Dictionary<string, List<string>> dupKeysByGroup, out List<string> dupKeysNoGroup)
        {
            // Comparisons are case-sensitive, and the same key may appear once in each of several
            // groups. Example: three rows (G, K) give dupKeysByGroup {G: [K, K]}, since each
            // repeat after the first is listed. Two ungrouped rows with key K give dupKeysNoGroup
            // [K].
            dupKeysByGroup = new Dictionary<string, List<string>>();
            dupKeysNoGroup = new List<string>();

            Dictionary<string, List<string>> keysByGroup = new Dictionary<string, List<string>>();
            List<string> keysNoGroup = new List<string>();
            
            foreach (AsoNewApp app in mNewAppList)
            {
                if (string.IsNullOrWhiteSpace(app.Group))
                {
                    // App keys without groups have to be unique
                    if (keysNoGroup.Contains(app.AppKey))
                    {
                        dupKeysNoGroup.Add(app.AppKey);
                    }
                    else
                    {
                        keysNoGroup.Add(app.AppKey);
                    } 
                    continue;
                }

                if (keysByGroup.ContainsKey(app.Group))
                {
                    // App keys with groups have to be unique within the group
                    if (keysByGroup[app.Group].Contains(app.AppKey))
                    {
                        // Duplicate key
                        if (dupKeysByGroup.ContainsKey(app.Group))
                        {
                            dupKeysByGroup[app.Group].Add(app.AppKey);
                        }
                        else
                        {
                            dupKeysByGroup[app.Group] = new List<string>() { app.AppKey };
                        }
                    }
                    else
                    {
                        keysByGroup[app.Group].Add(app.AppKey);
                    }
                    continue;
                }

                // The first row seen for a group starts that group's key list.
                keysByGroup[app.Group] = new List<string>() {app.AppKey};
            }

            return dupKeysByGroup.Count == 0 && dupKeysNoGroup.Count == 0;
        }

        /// <summary>
        /// Checks whether credentials within the same group have the same domain, username, and password values. Apps in the
        /// same group must have the same credentials.
        /// </summary>
        /// <param name="inconsistentGroups">List of group names that don't have consistent credentials throughout.</param>
        /// <returns>
        /// A value indicating whether all the credentials are consistent within the same group. True if all groups
        /// have the same credentials, false otherwise.
        /// </returns>
        private bool CheckGroupCredsConsistency(out List<string> inconsistentGroups)
        {
            // Each row is compared with the first row seen for its group, since that dictionary
            // entry is never replaced. A group is listed once per mismatching row: users u1, u2,
            // u3 in one group list it twice. Domain and user name use string inequality, so null
            // and empty count as different. Passwords are compared by their ToStringExtension
            // text.
            inconsistentGroups = new List<string>();
            Dictionary<string, AsoNewApp> credsByGroup = new Dictionary<string, AsoNewApp>();
            
            // Loop through all rows and put all the groups as they are encountered.
            // If Group is not seen before, add group to dictionary and save the row's credentialItem for later.
            // If group already exists (checking with dictionary), check current item's creds with existing data.
            foreach (AsoNewApp newApp in mNewAppList)
            {
                // Only the ones with groups will need the consistency check
                if (string.IsNullOrWhiteSpace(newApp.Group))
                {
                    continue;
                }
                
                if (credsByGroup.ContainsKey(newApp.Group))
                {
                    // Check if this row matches latest saved credentials. Add group to list if they don't match.
                    AsoNewApp existingCheck = credsByGroup[newApp.Group];
                    if (existingCheck.Domain != newApp.Domain ||
                        existingCheck.UserName != newApp.UserName ||
                        existingCheck.Password.ToStringExtension() != newApp.Password.ToStringExtension())
                    {
                        inconsistentGroups.Add(newApp.Group);
                    }
                    continue;
                }

                credsByGroup[newApp.Group] = newApp;
            }

            return inconsistentGroups.Count == 0;
        }
        #endregion
        
        #region Helper Methods
        /// <summary>
        /// GetColumn throws rather than returning when no column matches, so this returns false
        /// only for a different index.
        /// </summary>
        private bool IsColumn(int columnIndex, string propertyName)
        {
            DataGridViewColumn column = GetColumn(propertyName);
            return column != null && columnIndex == column.Index;
        }

        /// <summary>
        /// The match ignores case. A null or empty name throws ArgumentNullException, and an
        /// unmatched name throws ApplicationException.
        /// </summary>
        private DataGridViewColumn GetColumn(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            foreach (DataGridViewColumn column in gridNewApps.Columns)
            {
                if (column.DataPropertyName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                {
                    return column;
                }
            }

            throw new ApplicationException("Unable to find a columnn bound to Property: " + propertyName);
        }

        /// <summary>
        /// The temporary TextBox exists only to read the platform's system password character, and
        /// it is disposed before the character is returned.
        /// </summary>
        private char GetPasswordChar()
        {
            // Screen readers properly announce contents of text fields with a standard 
            // password char. So we just set the password char to the standard for the
            // user's platform and leave the caller's secure string along.
            using (var textBox = new TextBox())
            {
                textBox.UseSystemPasswordChar = true;
                return textBox.PasswordChar;
            }
        }

        /// <summary>
        /// Enumerates the columns in collection order, which can differ from display order because
        /// users may reorder columns.
        /// </summary>
        private DataGridViewColumn GetFirstEditableColumn()
        {
            foreach (DataGridViewColumn column in gridNewApps.Columns)
            {
                if (column.Visible && !column.ReadOnly)
                {
                    return column;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the size limits so Width can change, then pins Min and Max to the new size. Each
        /// visible, non-empty cell's text is measured on a 1x1 bitmap, and columns only ever widen.
        /// Example: widths summing to 1200 are capped at 1070 and switched to Fill; with a grid
        /// Left of 9, the form width becomes 9*2+1070 = 1088, plus any visible vertical scrollbar.
        /// </summary>
        private void SizeColumnsToFitData()
        {
            this.MinimumSize = Size.Empty;
            this.MaximumSize = Size.Empty;

            // Temporarily resize grid columns to fit data 
            using (var mockImage = new Bitmap(1, 1))
            {
                using (var graphics = Graphics.FromImage(mockImage))
                {
                    foreach (DataGridViewRow row in gridNewApps.Rows)
                    {
                        foreach (DataGridViewCell cell in row.Cells)
                        {
                            if (!gridNewApps.Columns[cell.ColumnIndex].Visible)
                            {
                                continue;
                            }
                            string value = cell.Value?.ToString();
                            if (string.IsNullOrEmpty(value))
                            {
                                continue;
                            }
                            Font font = gridNewApps.Columns[cell.ColumnIndex].DefaultCellStyle.Font;
                            if (font == null)
                            {
                                font = gridNewApps.DefaultCellStyle.Font;
                            }
                            int width;
                            var size = graphics.MeasureString(value, font);
                            width = (int) Math.Ceiling(size.Width);
                            gridNewApps.Columns[cell.ColumnIndex].Width = Math.Max(gridNewApps.Columns[cell.ColumnIndex].Width, width);
                        }
                    }
                }
            }

            // Sums the widths of all columns, since None places no filter on column state.
            int columnWidths = gridNewApps.Columns.GetColumnsWidth(DataGridViewElementStates.None);

            //The grid widths are limited to MAX_GRID_WIDTH, otherwise the form won't fit well
            if (columnWidths > MAX_GRID_WIDTH)
            {
                columnWidths = MAX_GRID_WIDTH;

                //Set the Mode to Fill so the columns will fill the width of the grid
                foreach (DataGridViewColumn column in gridNewApps.Columns)
                {
                    column.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
                }
            }

            // Now resize form to match grid width
            this.Width = gridNewApps.Left * 2 + columnWidths;

            // If the grid is scrollable, add some extra width
            // Visible vertical scrollbar
            VScrollBar scrollBar = gridNewApps.Controls.OfType<VScrollBar>().FirstOrDefault();
            if (scrollBar != null && scrollBar.Visible)
            {
                this.Width += scrollBar.Width;
            }

            // Last column should occupy as much remaining space as it could (consistent behavior across windows version)
            int lastColIndex = gridNewApps.Columns.Count - 1;
            // A FillWeight of 200 against the default of 100 gives the last column twice the share
            // of any spare width among fill columns.
            gridNewApps.Columns[lastColIndex].FillWeight = 200f;
            gridNewApps.Columns[lastColIndex].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            this.MinimumSize = Size;
            this.MaximumSize = Size;
        }

        /// <summary>
        /// Height is the grid's top plus the header and row heights plus the button area, capped at
        /// 410. Example: top 38, header 22, one 24-pixel row and a 45-pixel button area give 129;
        /// twenty rows give 585, which is capped to 410. The size is then pinned by setting both
        /// limits.
        /// </summary>
        private void SizeFormToFit()
        {
            this.MinimumSize = Size.Empty;
            this.MaximumSize = Size.Empty;

            Update();

            // Uses all rows, since None places no filter on row state.
            int rowsHeight = gridNewApps.Rows.GetRowsHeight(DataGridViewElementStates.None) + gridNewApps.ColumnHeadersHeight;
            Height = Math.Min(gridNewApps.Top + rowsHeight + mButtonAreaHeight, MAX_FORM_HEIGHT);

            // Show scrollbar if the grid exceeds form height
            if (gridNewApps.Bottom > Height - mButtonAreaHeight)
            {
                int originalHeight = Height;
                Height = 100;
                Invalidate();
                Refresh();
                Height = originalHeight;
            }

            this.MinimumSize = Size;
            this.MaximumSize = Size;

            Refresh();

            // Hides the horizontal scrollbar after the refresh, leaving only vertical scrolling.
            InteropHelper.User32.ShowScrollBar(gridNewApps.Handle, (int) InteropHelper.User32.ScrollBarConstants.SbHorz, false);
        }

        private void SetTopMost()
        {
            // NOMOVE and NOSIZE make the call change only the z-order, placing the window among
            // the topmost windows.
            InteropHelper.User32.SetWindowPos(Handle, (IntPtr) InteropHelper.User32.SpecialWindowHandles.HWND_TOPMOST,
                0, 0, 0, 0, InteropHelper.User32.SetWindowPosFlags.SWP_NOMOVE | InteropHelper.User32.SetWindowPosFlags.SWP_NOSIZE);
        }
        #endregion
        
        /// <summary>
        /// Overrides the <see cref="Dispose()"/> method to dispose of the components collection.
        /// </summary>
        /// <param name="disposing">Indicates whether the call to dispose came from the class or the garbage collector.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes of the components collection.
                if (components != null) 
                    components.Dispose();
            }
            
            // Calls the dispose method inherited from the base class.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes all the components for the dialog box.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            this.bindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.btnOk = new Button();
            this.btnCancel = new Button();
            this.gridNewApps = new DataGridView();
            this.asoNewAppBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.credentialGroupBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.labelEnterCredentials = new Label();
            cbWrapText = new CheckBox();
            labelWrapText = new Label();
            this.groupDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.appKeyDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.categoryDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.domainDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.userNameDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            this.passwordDataGridViewTextBoxColumn = new DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize) this.bindingSource).BeginInit();
            ((System.ComponentModel.ISupportInitialize) this.gridNewApps).BeginInit();
            ((System.ComponentModel.ISupportInitialize) this.asoNewAppBindingSource).BeginInit();
            ((System.ComponentModel.ISupportInitialize) this.credentialGroupBindingSource).BeginInit();
            this.SuspendLayout();
            // 
            // btnOk
            // 
            this.btnOk.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnOk.AutoSize = true;
            this.btnOk.DialogResult = DialogResult.OK;
            this.btnOk.Location = new Point(654, 214);
            this.btnOk.Margin = new Padding(2);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new Size(56, 24);
            this.btnOk.TabIndex = 1;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnCancel.AutoSize = true;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(715, 214);
            this.btnCancel.Margin = new Padding(2);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(56, 24);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // gridNewApps
            // 
            this.gridNewApps.AllowUserToOrderColumns = true;
            this.gridNewApps.Anchor = ((AnchorStyles) ((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.gridNewApps.AutoGenerateColumns = false;
            this.gridNewApps.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            this.gridNewApps.BorderStyle = BorderStyle.Fixed3D;
            this.gridNewApps.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 7.8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            this.gridNewApps.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.gridNewApps.ColumnHeadersHeight = 22;
            this.gridNewApps.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.gridNewApps.Columns.AddRange(new DataGridViewColumn[] {
            this.groupDataGridViewTextBoxColumn,
            this.appKeyDataGridViewTextBoxColumn,
            this.categoryDataGridViewTextBoxColumn,
            this.domainDataGridViewTextBoxColumn,
            this.userNameDataGridViewTextBoxColumn,
            this.passwordDataGridViewTextBoxColumn});
            this.gridNewApps.DataSource = this.asoNewAppBindingSource;
            this.gridNewApps.EnableHeadersVisualStyles = false;
            this.gridNewApps.Location = new Point(9, 38);
            this.gridNewApps.Margin = new Padding(2);
            this.gridNewApps.MultiSelect = false;
            this.gridNewApps.Name = "gridNewApps";
            this.gridNewApps.RowHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            this.gridNewApps.RowHeadersVisible = false;
            this.gridNewApps.RowHeadersWidth = 150;
            this.gridNewApps.RowTemplate.Height = 24;
            this.gridNewApps.RowTemplate.Resizable = DataGridViewTriState.True;
            this.gridNewApps.ScrollBars = ScrollBars.Vertical;
            this.gridNewApps.SelectionMode = DataGridViewSelectionMode.CellSelect;
            this.gridNewApps.Size = new Size(762, 165);
            this.gridNewApps.TabIndex = 0;
            this.gridNewApps.CellBeginEdit += this.GridNewApps_CellBeginEdit;
            this.gridNewApps.CellPainting += this.GridNewApps_CellPainting;
            // 
            // asoNewAppBindingSource
            // 
            this.asoNewAppBindingSource.DataSource = typeof(AsoNewApp);
            // 
            // credentialGroupBindingSource
            // 
            this.credentialGroupBindingSource.DataSource = typeof (AsoNewApp);
            //
            // labelEnterCredentials
            //
            this.labelEnterCredentials.AutoSize = true;
            this.labelEnterCredentials.Location = new System.Drawing.Point(7, 7);
            this.labelEnterCredentials.Margin = new Padding(2, 0, 2, 0);
            this.labelEnterCredentials.Name = "labelEnterCredentials";
            this.labelEnterCredentials.Size = new Size(120, 13);
            this.labelEnterCredentials.TabIndex = 3;
            this.labelEnterCredentials.Tag = "Header1";
            this.labelEnterCredentials.Text = "Enter New Applications:";
            //
            // cbWrapText
            //
            cbWrapText.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            cbWrapText.AutoSize = true;
            cbWrapText.Location = new Point(693, 8);
            cbWrapText.Margin = new Padding(2);
            cbWrapText.Name = "cbWrapText";
            cbWrapText.Size = new Size(15, 14);
            cbWrapText.TabIndex = 6;
            cbWrapText.UseVisualStyleBackColor = true;
            cbWrapText.CheckedChanged += this.CbWrapText_CheckedChanged;
            //
            // labelWrapText
            //
            labelWrapText.Anchor = AnchorStyles.Right | AnchorStyles.Top;
            labelWrapText.AutoSize = true;
            labelWrapText.Location = new Point(712, 7);
            labelWrapText.Margin = new Padding(2, 0, 2, 0);
            labelWrapText.Name = "labelWrapText";
            labelWrapText.Size = new Size(57, 13);
            labelWrapText.TabIndex = 7;
            labelWrapText.Tag = "";
            labelWrapText.Text = "Wrap Text";
            //
            // groupDataGridViewTextBoxColumn
            //
            this.groupDataGridViewTextBoxColumn.DataPropertyName = nameof(AsoNewApp.Group);
            this.groupDataGridViewTextBoxColumn.HeaderText = "Group Name";
            this.groupDataGridViewTextBoxColumn.Name = "groupDataGridViewTextBoxColumn";
            this.groupDataGridViewTextBoxColumn.Width = 150;
            // 
            // appKeyDataGridViewTextBoxColumn
            // 
            this.appKeyDataGridViewTextBoxColumn.DataPropertyName = APP_KEY_PROPERTY;
            this.appKeyDataGridViewTextBoxColumn.HeaderText = "App Key";
            this.appKeyDataGridViewTextBoxColumn.Name = "appKeyDataGridViewTextBoxColumn";
            this.appKeyDataGridViewTextBoxColumn.Width = 150;
            // 
            // categoryDataGridViewTextBoxColumn
            // 
            this.categoryDataGridViewTextBoxColumn.DataPropertyName = nameof(AsoNewApp.Category);
            this.categoryDataGridViewTextBoxColumn.HeaderText = "Category";
            this.categoryDataGridViewTextBoxColumn.Name = "categoryDataGridViewTextBoxColumn";
            // 
            // domainDataGridViewTextBoxColumn
            // 
            this.domainDataGridViewTextBoxColumn.DataPropertyName = DOMAIN_PROPERTY;
            this.domainDataGridViewTextBoxColumn.HeaderText = DOMAIN_PROPERTY;
            this.domainDataGridViewTextBoxColumn.Name = "domainDataGridViewTextBoxColumn";
            // 
            // userNameDataGridViewTextBoxColumn
            // 
            this.userNameDataGridViewTextBoxColumn.DataPropertyName = nameof(AsoNewApp.UserName);
            this.userNameDataGridViewTextBoxColumn.HeaderText = "User Name";
            this.userNameDataGridViewTextBoxColumn.Name = "userNameDataGridViewTextBoxColumn";
            // 
            // passwordDataGridViewTextBoxColumn
            // 
            this.passwordDataGridViewTextBoxColumn.DataPropertyName = PASSWORD_PROPERTY;
            this.passwordDataGridViewTextBoxColumn.HeaderText = PASSWORD_PROPERTY;
            this.passwordDataGridViewTextBoxColumn.Name = "passwordDataGridViewTextBoxColumn";
            // 
            // AsoCredentialDialogAdd
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(780, 248);
            this.Controls.Add(this.labelWrapText);
            this.Controls.Add(cbWrapText);
            this.Controls.Add(this.labelEnterCredentials);
            this.Controls.Add(this.gridNewApps);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            
            this.Margin = new Padding(2);
            this.MinimizeBox = false;
            this.Name = "AsoCredentialDialogAdd";
            this.ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Assisted Sign-On";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize) (this.bindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (this.gridNewApps)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (this.asoNewAppBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize) (this.credentialGroupBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        
        /// <summary>
        /// A class containing all the properties of the app as it is being added in the dialog window.
        /// </summary>
        public class AsoNewApp : IDisposable
        {
            /// <summary>
            /// Gets or sets the specific app key.
            /// </summary>
            /// <value>The value of the application key.</value>
            public string AppKey { get; set; }
            /// <summary>
            /// Gets or sets the specific group name for a set of apps.
            /// </summary>
            /// <value>The group name.</value>
            public string Group { get; set; }
            /// <summary>
            /// Gets or sets the category.
            /// </summary>
            /// <value>The category for the apps set.</value>
            public string Category { get; set; }
            /// <summary>
            /// Gets or sets the domain name.
            /// </summary>
            /// <value>The value of the domain.</value>
            public string Domain { get; set; }
            /// <summary>
            /// Gets or sets the username.
            /// </summary>
            /// <value>The value of the user name.</value>
            public string UserName { get; set; }
            /// <summary>
            /// Gets or sets the password.
            /// </summary>
            /// <value>The value of the application password.</value>
            [TypeConverter(typeof(CredentialHelper.SecureStringConverter))]
            public SecureString Password { get; set; }

            /// <summary>
            /// Returns true if the entries are all empty, or false otherwise.
            /// </summary>
            /// <returns></returns>
            public bool IsEmpty()
            {
                // Used by CheckUserInput to drop untouched rows; a row is empty only when all six
                // fields are blank, the password judged by its string form.
                return  string.IsNullOrWhiteSpace(AppKey) && 
                        string.IsNullOrWhiteSpace(Group) && 
                        string.IsNullOrWhiteSpace(Category) &&
                        string.IsNullOrWhiteSpace(Domain) &&
                        string.IsNullOrWhiteSpace(UserName) && 
                        string.IsNullOrWhiteSpace(Password.ToStringExtension());
            }

            /// <summary>
            /// Disposes the Password.
            /// </summary>
            public void Dispose()
            {
                // Releases the SecureString and clears every field so the row no longer holds
                // entered values. A second call only sets already-null fields to null again.
                if (Password != null)
                {
                    Password.Dispose();
                    Password = null;
                }

                AppKey = null;
                Group = null;
                Category = null;
                Domain = null;
                UserName = null;
            }
        }
    }
}
