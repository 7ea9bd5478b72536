/*
 * A Windows Forms editor for stored credentials. The constructor fills the credential-type list
 * and the robot-index list, then loads every stored entry into a sorted grid through
 * CredentialHelper. Clicking a grid row copies its values back into the input fields. Add, Remove
 * and Remove All each run their confirmations, call CredentialHelper, clear the inputs and rebuild
 * the grid from storage. The mSettingInputs flag spans one row click and the type-change handler
 * it triggers, so copied row values are not overwritten by defaults.
 */
using Torrovio.RpaService.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Security;
using System.Windows.Forms;

namespace Torrovio.RpaService.CredentialManagerUI
{
    public partial class CredentialManagerForm : Form
    {
        private const string WORKGROUP_TOOLTIP_TEXT = "Add multiple values for workgroup " +
            "\nseparated by comma e.g Workgroup1, Workgroup2. " +
            "\nIncase where workgroup is empty, credentials will be set for default workgroup";

        private const string CRED_MGR_TITLE = "Credential Manager";

        private ToolTip mWorkgroupToolTip;
        /// <summary>
        /// Set while a grid row's values are being copied into the inputs. ChangeExtraFieldsState
        /// reads it to skip choosing the default robot index, then clears it.
        /// </summary>
        private volatile bool mSettingInputs;

        public CredentialManagerForm()
        {
            try
            {
                InitializeComponent();

                Load += CredentialManagerForm_Load;
                mLabelSetOutputStatus.Text = string.Empty;
                mLabelGetOutputStatus.Text = string.Empty;
                mDataGridEntries.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

                // Keeping the insertion order matters because the Load handler selects index 0 as
                // the initial credential type.
                mComboBoxCredentialType.Sorted = false;   // CredentialEntries are in specific display order
                mComboBoxRobotIndex.Sorted = false;

                mWorkgroupToolTip = new ToolTip();

                foreach (string name in CredentialEntries.EntryNames)
                {
                    mComboBoxCredentialType.Items.Add(name);
                }
                mComboBoxCredentialType.SelectedIndex = -1;

                BuildRobotIndexItems();

                GetAllCredentials();

                // Config is loaded after the robot-index list has been built, so the list reflects
                // whatever AppSettings.MaxRobots held before this call.
                if (!AppSettings.TryLoadConfigFiles())
                {
                    MessageBox.Show(this, "Failed to load Robot Manager and RPA Service configurations from file.",
                        "Torrovio RPA Service Credential Manager", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                // A failure here is shown in the details status label, not in a dialog, and the
                // form still opens.
                PrintMessage("Error initializing. " + ex.Message, true, false);
            }
        }

        private void ButtonAddCredential_Click(object sender, EventArgs eventArgs)
        {
            ClearMessage();
            try
            {
                // The credential-type combo is a drop-down list, so its Text is empty while
                // nothing is selected. This check also protects the SelectedItem.ToString() calls
                // further down.
                if (string.IsNullOrWhiteSpace(mComboBoxCredentialType.Text) || string.IsNullOrWhiteSpace(mTextboxUserName.Text))
                {
                    PrintMessage("Missing required fields.", true, false);
                    return;
                }
                // Robot-index items are boxed ints plus an empty string. Any selected int passes
                // this parse, and the empty or unselected case skips the check.
                if (!string.IsNullOrWhiteSpace(mComboBoxRobotIndex.SelectedItem?.ToString()) &&
                    !int.TryParse(mComboBoxRobotIndex.SelectedItem.ToString(), out _))
                {
                    PrintMessage("Robot Index Must be number.", true, false);
                    return;
                }
                // The duplicate, empty-workgroup and password-mismatch prompts only apply to types
                // CredentialHelper treats as Windows options. Other types go straight to
                // AddCredentials.
                if (CredentialHelper.IsWindowsOption(mComboBoxCredentialType.SelectedItem.ToString()))
                {
                    if (CheckCurrentInputCredsExists())
                    {
                        DialogResult dialogUpdate = MessageBoxEx.Show(this,
                            "Same " + mComboBoxCredentialType.SelectedItem.ToString() + " credentials already exists. Update?",
                            CRED_MGR_TITLE, MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        if (dialogUpdate != DialogResult.Yes)
                        {
                            return;
                        }
                    }

                    if (string.IsNullOrEmpty(mTextboxWorkgroup.Text))
                    {
                        DialogResult dialogWG = MessageBoxEx.Show(this,
                            "No workgroup entered. Credentials will be used for default workgroup. Continue?",
                            CRED_MGR_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                        if (dialogWG != DialogResult.OK)
                        {
                            return;
                        }
                    }

                    SecureString secPassword = CredentialHelper.ToSecureString(mTextboxPassword.Text);
                    // A false result means this username already has a different stored password.
                    // The prompt warns that saving will change it for every workgroup that uses
                    // this username.
                    if (!CredentialHelper.VerifyPassword(mComboBoxCredentialType.Text, mTextboxUserName.Text, secPassword))
                    {
                        DialogResult dialogPassword = MessageBoxEx.Show(this,
                            "Password does not match the password previously entered for this username." +
                            " The password will be updated for all workgroups with this username. Continue? ",
                            CRED_MGR_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);

                        if (dialogPassword != DialogResult.OK)
                        {
                            return;
                        }
                    }
                }

                // The inputs are cleared and the grid is rebuilt only after a successful add. If
                // AddEntry throws, the typed values stay in place for another attempt.
                AddCredentials();

                EmptyInputFields();

                GetAllCredentials();
            }
            catch (Exception ex)
            {
                PrintMessage(mComboBoxCredentialType.Text + " failed to add. " + ex.Message, true, false);
            }
        }

        private void ButtonRemoveCredential_Click(object sender, EventArgs eventArgs)
        {
            ClearMessage();
            // The Load handler clears the grid's current cell, so Remove does nothing until a row
            // has been clicked.
            if (mDataGridEntries.CurrentRow == null)
            {
                PrintMessage("No credentials selected. Cannot remove.", true, false);
                return;
            }
            try
            {
                // The type is read from the combo, which a row click sets to that row's type.
                // Beyond Trust types skip the existence lookup and go straight to the
                // confirmation.
                if (!(CredentialHelper.IsBeyondTrustOption(mComboBoxCredentialType.SelectedItem.ToString()) ||
                    CheckCurrentRowCredsExists()))
                {
                    PrintMessage(mComboBoxCredentialType.SelectedItem.ToString() + " does not exist. Cannot remove.", true, false);
                    return;
                }

                DialogResult dialog = MessageBoxEx.Show(this,
                    "Remove selected " + mComboBoxCredentialType.SelectedItem.ToString() + " credentials?",
                    CRED_MGR_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                if (dialog != DialogResult.OK)
                {
                    return;
                }

                // The entry to remove is identified by the grid row's values, not by the input
                // fields, which the user may have edited since the click.
                GetRowData(mDataGridEntries.CurrentRow, out string credType, out string userName, out string domain, out string workgroup, out string robotIndex);

                if (CredentialHelper.RemoveEntry(credType, domain, userName, workgroup, robotIndex))
                {
                    PrintMessage("Successfully removed " + mComboBoxCredentialType.SelectedItem.ToString() + " credentials.", true, true);
                    EmptyInputFields();
                }
                else
                {
                    PrintMessage("Failed to remove " + mComboBoxCredentialType.SelectedItem.ToString() + " credentials.", true, false);
                }

                GetAllCredentials();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(this,
                    "Failed to remove " + mComboBoxCredentialType.SelectedItem.ToString() + " credentials." +
                    "\n" + ex.Message, CRED_MGR_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void ButtonClear_Click(object sender, EventArgs e)
        {
            try
            {
                ClearMessage();
                DialogResult dialog = MessageBoxEx.Show(this, "Remove all credentials?",
                    CRED_MGR_TITLE, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);

                if (dialog != DialogResult.OK)
                {
                    return;
                }
                // These results go to the list-side status label because this button sits under
                // the grid. The DataSource reset is replaced by the rebind in GetAllCredentials
                // just below.
                if (CredentialHelper.ClearAll())
                {
                    PrintMessage("Sucessfully removed all credentials.", false, true);
                    mDataGridEntries.DataSource = null;
                }
                else
                {
                    PrintMessage("Failed to remove all credentials.", false, false);
                }
                EmptyInputFields();

                GetAllCredentials();
            }
            catch (Exception ex)
            {
                MessageBoxEx.Show(this, "Failed to remove credentials.\n" + ex.Message,
                    CRED_MGR_TITLE, MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
        }

        private void DataGridEntries_Click(object sender, EventArgs e)
        {
            DataGridViewRow row = mDataGridEntries.CurrentRow;
            if (row == null)
            {
                return;
            }
            // Assigning SelectedItem fires ComboBoxCredentialType_SelectedIndexChanged, which
            // clears Domain and Workgroup and may pick a default robot index. The flag suppresses
            // that default, and the text fields are filled only after the assignment so the
            // handler cannot wipe them.
            mSettingInputs = true;

            GetRowData(row, out string credType, out string userName, out string domain,
                out string workgroup, out string robotIndex);

            mComboBoxCredentialType.SelectedItem = credType;
            mTextboxUserName.Text = userName;
            mTextboxDomain.Text = domain;
            mTextboxWorkgroup.Text = workgroup;

            // This rebuilds the index list and selects the row's index. An index above MaxRobots
            // is added as an extra item, so the row's value can still be shown.
            BuildRobotIndexItems(robotIndex);
        }

        private void DataGridEntries_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs eventArgs)
        {
            for (int c = 0; c < mDataGridEntries.Columns.Count; c++)
            {
                // Programmatic mode stops header clicks from re-sorting, which keeps the order set
                // by the view in GetAllCredentials.
                mDataGridEntries.Columns[c].SortMode = DataGridViewColumnSortMode.Programmatic;
            }
            // The first two columns are sized to their contents, and the remaining columns share
            // the leftover width under the Fill mode set in GetAllCredentials.
            mDataGridEntries.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            mDataGridEntries.Columns[1].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
        }

        private void TextboxWorkgroup_Enter(object sender, EventArgs eventArgs)
        {
            if (!(sender is TextBox tb))
            {
                return;
            }
            // The tooltip appears 30 pixels below the text box's top-left corner and hides after
            // 3000 ms.
            mWorkgroupToolTip.Show(WORKGROUP_TOOLTIP_TEXT, tb, 0, 30, 3000);
        }

        private void TextboxWorkgroup_Leave(object sender, EventArgs e)
        {
            if (!(sender is TextBox tb))
            {
                return;
            }
            mWorkgroupToolTip.Hide(tb);
        }

        private void ComboBoxCredentialType_SelectedIndexChanged(object sender, EventArgs eventArgs)
        {
            // The three named types have no domain, workgroup or robot index, so those fields are
            // disabled and emptied. Every other type enables them and gets a fresh robot-index
            // list.
            switch (mComboBoxCredentialType.SelectedItem.ToString())
            {
                case "Beyond Trust API Group":
                    ChangeExtraFieldsState(false);
                    mLabelUserName.Text = "API Group";
                    mLabelPassword.Text = "API Key";
                    mTextboxPassword.Enabled = true;
                    break;
                case "Beyond Trust Runas User":
                    ChangeExtraFieldsState(false);
                    mLabelUserName.Text = "Runas User";
                    mLabelPassword.Text = "Password";
                    mTextboxPassword.Enabled = true;
                    break;
                case "RegistrationOperator":
                    ChangeExtraFieldsState(false);
                    mLabelUserName.Text = "Username";
                    mLabelPassword.Text = "Password";
                    mTextboxPassword.Enabled = true;
                    break;
                default:
                    ChangeExtraFieldsState(true);
                    mLabelUserName.Text = "Username";
                    mLabelPassword.Text = "Password";
                    mTextboxPassword.Enabled = true;
                    BuildRobotIndexItems();
                    break;
            }
        }

        private void AddCredentials()
        {
            // The robot index is null when nothing is selected. That is always the case for the
            // three types whose robot combo is disabled, because ChangeExtraFieldsState sets its
            // SelectedItem to null.
            CredentialHelper.AddEntry(mComboBoxCredentialType.Text, mTextboxDomain.Text, mTextboxUserName.Text,
                CredentialHelper.ToSecureString(mTextboxPassword.Text), mTextboxWorkgroup.Text, mComboBoxRobotIndex.SelectedItem?.ToString());

            PrintMessage(mComboBoxCredentialType.Text + " added successfully.", true, true);
        }

        /// <summary>
        /// isSet chooses the label under the details group (true) or the one under the grid
        /// (false). isSuccess chooses dark green or red.
        /// </summary>
        private void PrintMessage(string message, bool isSet, bool isSuccess)
        {
            if (isSet)
            {
                mLabelSetOutputStatus.Text = message;
                mLabelSetOutputStatus.ForeColor = isSuccess ? Color.DarkGreen : Color.Red;
            }
            else
            {
                mLabelGetOutputStatus.Text = message;
                mLabelGetOutputStatus.ForeColor = isSuccess ? Color.DarkGreen : Color.Red;
            }
        }

        private void ClearMessage()
        {
            mLabelGetOutputStatus.Text = string.Empty;
            mLabelSetOutputStatus.Text = string.Empty;
        }

        private void GetAllCredentials()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Credential");
            dt.Columns.Add("UserName");
            dt.Columns.Add("Domain");
            dt.Columns.Add("Workgroup");
            dt.Columns.Add("RobotIndex");
            // The integer copy exists only so the view sorts robot indexes numerically, with "10"
            // after "9". A blank index becomes 0 so those rows come first within their credential
            // and workgroup.
            dt.Columns.Add("RobotIndexSort", typeof(int));  // column for sorting only

            var entries = CredentialHelper.GetEntries();
            foreach ((string name, CredentialInfo info) in entries)
            {
                DataRow row = dt.NewRow();
                row["Credential"] = name;
                row["UserName"] = info.UserName;
                row["Domain"]= info.Domain;
                row["Workgroup"] = info.Workgroup;
                row["RobotIndex"] = info.RobotIndex;
                row["RobotIndexSort"] = (string.IsNullOrWhiteSpace(info.RobotIndex) ? "0" : info.RobotIndex);
                dt.Rows.Add(row);
            }
            DataView sortedView = dt.DefaultView;
            sortedView.Sort = "Credential ASC, Workgroup ASC, RobotIndexSort ASC, UserName ASC";
            // The sort key column is dropped so it does not show in the grid. GetRowData's cell
            // positions rely on the five columns that remain, in this order.
            dt.Columns.Remove("RobotIndexSort");

            mDataGridEntries.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            mDataGridEntries.DataSource = sortedView;
            // dispose the secure strings
            entries.ForEach(e => e.Item2.Dispose());
        }

        private bool CheckCurrentInputCredsExists()
        {
            string userName = mTextboxUserName.Text;
            string workgroup = mTextboxWorkgroup.Text;
            string robotIndex = mComboBoxRobotIndex.SelectedItem?.ToString();
            string credType = mComboBoxCredentialType.SelectedItem.ToString();

            // The domain is not passed, so an entry that differs only by domain still counts as
            // existing.
            return CredentialHelper.IsDuplicateEntry(credType, userName, workgroup, robotIndex);
        }

        private bool CheckCurrentRowCredsExists()
        {
            GetRowData(mDataGridEntries.CurrentRow, out string credType, out string userName, out _,
                out string workgroup, out string robotIndex);

            // Only the boolean result is used. The retrieved values are discarded.
            return CredentialHelper.GetCredentials(credType, workgroup, robotIndex, out _, out _,
                out _, out _, true, global::RaltaRix.Security.CredentialParameterType.Login);
        }

        private void GetRowData(DataGridViewRow row, out string type, out string userName, out string domain,
            out string workgroup, out string robotIndex)
        {
            // The cell order mirrors the DataTable columns built in GetAllCredentials. A null
            // field is stored as DBNull, whose ToString gives an empty string.
            type = row.Cells[0].Value.ToString();
            userName = row.Cells[1].Value.ToString();
            domain = row.Cells[2].Value.ToString();
            workgroup = row.Cells[3].Value.ToString();
            robotIndex = row.Cells[4].Value.ToString();
        }

        /// <summary>
        /// The credential-type selection is left as it is. Only the typed fields and the
        /// robot-index choice are reset.
        /// </summary>
        private void EmptyInputFields()
        {
            mTextboxUserName.Text = string.Empty;
            mTextboxPassword.Text = string.Empty;
            mTextboxDomain.Text = string.Empty;
            mTextboxWorkgroup.Text = string.Empty;
            BuildRobotIndexItems();
        }

        private void ChangeExtraFieldsState(bool enable)
        {
            if (enable)
            {
                mComboBoxRobotIndex.Enabled = true;
                // A row click sets mSettingInputs so the row's own index is not replaced by index
                // 0, which is the empty "no index" item.
                if (!mSettingInputs && mComboBoxRobotIndex.Items.Count > 0)
                {
                    mComboBoxRobotIndex.SelectedIndex = 0;     // default robot index
                }
                mTextboxWorkgroup.Enabled = true;
                mTextboxDomain.Enabled = true;
            }
            else
            {
                mComboBoxRobotIndex.Enabled = false;
                mComboBoxRobotIndex.SelectedItem = null;
                mTextboxDomain.Enabled = false;
                mTextboxWorkgroup.Enabled = false;
            }
            // The flag is cleared here, so it only covers the one type change caused by a row
            // click.
            mSettingInputs = false;     // offically done with setting UI values
            // Domain and workgroup are emptied on every type change, whether the fields are
            // enabled or disabled.
            mTextboxDomain.Text = string.Empty;
            mTextboxWorkgroup.Text = string.Empty;
        }

        private void BuildRobotIndexItems(string newRobotIndex = null)
        {
            mComboBoxRobotIndex.Items.Clear();
            mComboBoxRobotIndex.Items.Add(string.Empty);
            // A null, empty or non-numeric value leaves newRobotNum at 0, which matches no
            // numbered item.
            int.TryParse(newRobotIndex, out int newRobotNum);

            // With MaxRobots at 1 or less, the list holds only the empty item plus any stored
            // index above 0. For example, a row index of "2" gives items "", 2 with 2 selected.
            if (AppSettings.MaxRobots <= 1)
            { // RPA Service configured to only run single Robot, no index needed
                if (newRobotNum > 0)
                {
                    mComboBoxRobotIndex.Items.Add(newRobotNum);
                    mComboBoxRobotIndex.SelectedItem = newRobotNum;
                }
            }
            else
            {
                // Items are boxed ints, so selecting by an int matches and selecting by a string
                // would not. For example, MaxRobots 3 and a row index of "5" gives items "", 1, 2,
                // 3, 5 with 5 selected.
                for (int r = 1; r <= AppSettings.MaxRobots; r++)
                {
                    mComboBoxRobotIndex.Items.Add(r);
                }
                if (newRobotNum > AppSettings.MaxRobots)
                {
                    mComboBoxRobotIndex.Items.Add(newRobotNum);
                }
                mComboBoxRobotIndex.SelectedItem = newRobotNum;
            }
        }

        private void CredentialManagerForm_Load(object sender, EventArgs e)
        {
            // Selecting the first entry runs the type-change handler, so the labels and enabled
            // fields match that type when the form appears.
            mComboBoxCredentialType.SelectedIndex = 0;
            // Clearing the current cell leaves CurrentRow null, so Remove requires an explicit row
            // click first.
            mDataGridEntries.ClearSelection();
            mDataGridEntries.CurrentCell = null;
        }
    }
}
