using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Torrovio.RpaService.CredentialManagerUI
{
    public partial class CredentialManagerForm
    {
        private IContainer components;
        private TabPage mTabPageGetCreds;
        private Button mButtonRemoveCredential;
        private Button mButtonAddCredential;
        private Label mLabelColon6;
        private Button mButtonClear;
        private Label mLabelGetOutputStatus;
        private Label mLabelSetOutputStatus;
        private TextBox mTextboxDomain;
        private TextBox mTextboxWorkgroup;
        private TextBox mTextboxUserName;
        private TextBox mTextboxPassword;
        private DataGridView mDataGridEntries;
        private Label mLabelCredentialType;
        private Label mLabelRobotIndex;
        private Label mLabelPassword;
        private Label mLabelColon1;
        private Label mLabelColon5;
        private Label mLabelDomain;
        private ComboBox mComboBoxCredentialType;
        private Label mLabelColon2;
        private Label mLabelColon3;
        private Label mLabelWorkgroup;
        private Label mLabelUserName;
        private Label mLabelColon4;
        private TabControl mTabControlMain;
        private GroupBox mGBSetCreds;
        private GroupBox mGBAllCreds;
        private ComboBox mComboBoxRobotIndex;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.mTabPageGetCreds = new TabPage();
            this.mGBAllCreds = new GroupBox();
            this.mDataGridEntries = new DataGridView();
            this.mLabelGetOutputStatus = new Label();
            this.mButtonClear = new Button();
            this.mButtonRemoveCredential = new Button();
            this.mGBSetCreds = new GroupBox();
            this.mComboBoxRobotIndex = new ComboBox();
            this.mLabelCredentialType = new Label();
            this.mLabelSetOutputStatus = new Label();
            this.mLabelColon4 = new Label();
            this.mButtonAddCredential = new Button();
            this.mLabelUserName = new Label();
            this.mLabelColon6 = new Label();
            this.mLabelWorkgroup = new Label();
            this.mLabelColon3 = new Label();
            this.mLabelColon2 = new Label();
            this.mComboBoxCredentialType = new ComboBox();
            this.mLabelDomain = new Label();
            this.mLabelColon5 = new Label();
            this.mTextboxDomain = new TextBox();
            this.mLabelColon1 = new Label();
            this.mTextboxWorkgroup = new TextBox();
            this.mLabelPassword = new Label();
            this.mTextboxUserName = new TextBox();
            this.mLabelRobotIndex = new Label();
            this.mTextboxPassword = new TextBox();
            this.mTabControlMain = new TabControl();
            this.mTabPageGetCreds.SuspendLayout();
            this.mGBAllCreds.SuspendLayout();
            ((ISupportInitialize)this.mDataGridEntries).BeginInit();
            this.mGBSetCreds.SuspendLayout();
            this.mTabControlMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // mTabPageGetCreds
            // 
            this.mTabPageGetCreds.Controls.Add(this.mGBAllCreds);
            this.mTabPageGetCreds.Controls.Add(this.mGBSetCreds);
            this.mTabPageGetCreds.Location = new Point(4, 22);
            this.mTabPageGetCreds.Name = "mTabPageGetCreds";
            this.mTabPageGetCreds.Padding = new Padding(3);
            this.mTabPageGetCreds.Size = new Size(582, 604);
            this.mTabPageGetCreds.TabIndex = 1;
            this.mTabPageGetCreds.Text = "Credential Management";
            this.mTabPageGetCreds.UseVisualStyleBackColor = true;
            // 
            // mGBAllCreds
            // 
            this.mGBAllCreds.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mGBAllCreds.Controls.Add(this.mLabelGetOutputStatus);
            this.mGBAllCreds.Controls.Add(this.mButtonClear);
            this.mGBAllCreds.Controls.Add(this.mButtonRemoveCredential);
            this.mGBAllCreds.Controls.Add(this.mDataGridEntries);
            this.mGBAllCreds.Location = new Point(6, 6);
            this.mGBAllCreds.Name = "mGBAllCreds";
            this.mGBAllCreds.Size = new Size(569, 270);
            this.mGBAllCreds.TabIndex = 10;
            this.mGBAllCreds.TabStop = false;
            this.mGBAllCreds.Text = "All Credentials";
            // 
            // mDataGridEntries
            // 
            this.mDataGridEntries.AllowUserToAddRows = false;
            this.mDataGridEntries.AllowUserToDeleteRows = false;
            this.mDataGridEntries.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mDataGridEntries.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.mDataGridEntries.EditMode = DataGridViewEditMode.EditProgrammatically;
            this.mDataGridEntries.Location = new Point(6, 19);
            this.mDataGridEntries.MultiSelect = false;
            this.mDataGridEntries.Name = "mDataGridEntries";
            this.mDataGridEntries.RowHeadersVisible = false;
            this.mDataGridEntries.RowTemplate.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            this.mDataGridEntries.RowTemplate.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            this.mDataGridEntries.Size = new Size(552, 208);
            this.mDataGridEntries.TabIndex = 0;
            this.mDataGridEntries.DataBindingComplete += new DataGridViewBindingCompleteEventHandler(this.DataGridEntries_DataBindingComplete);
            this.mDataGridEntries.Click += new System.EventHandler(this.DataGridEntries_Click);
            // 
            // mLabelGetOutputStatus
            // 
            this.mLabelGetOutputStatus.AutoSize = true;
            this.mLabelGetOutputStatus.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelGetOutputStatus.ForeColor = Color.DarkGreen;
            this.mLabelGetOutputStatus.Location = new Point(6, 232);
            this.mLabelGetOutputStatus.MaximumSize = new Size(380, 0);
            this.mLabelGetOutputStatus.Name = "mLabelGetOutputStatus";
            this.mLabelGetOutputStatus.Size = new Size(129, 15);
            this.mLabelGetOutputStatus.TabIndex = 29;
            this.mLabelGetOutputStatus.Text = "Successfully Retrieved";
            // 
            // mButtonClear
            // 
            this.mButtonClear.Anchor = AnchorStyles.Right;
            this.mButtonClear.BackColor = Color.DarkBlue;
            this.mButtonClear.ForeColor = SystemColors.HighlightText;
            this.mButtonClear.Location = new Point(396, 232);
            this.mButtonClear.Name = "mButtonClear";
            this.mButtonClear.Size = new Size(78, 30);
            this.mButtonClear.TabIndex = 31;
            this.mButtonClear.Text = "Remove All";
            this.mButtonClear.UseVisualStyleBackColor = false;
            this.mButtonClear.Click += new System.EventHandler(this.ButtonClear_Click);
            // 
            // mButtonRemoveCredential
            // 
            this.mButtonRemoveCredential.Anchor = AnchorStyles.Right;
            this.mButtonRemoveCredential.BackColor = Color.DarkBlue;
            this.mButtonRemoveCredential.ForeColor = SystemColors.HighlightText;
            this.mButtonRemoveCredential.Location = new Point(480, 232);
            this.mButtonRemoveCredential.Name = "mButtonRemoveCredential";
            this.mButtonRemoveCredential.Size = new Size(78, 30);
            this.mButtonRemoveCredential.TabIndex = 30;
            this.mButtonRemoveCredential.Text = "Remove";
            this.mButtonRemoveCredential.UseVisualStyleBackColor = false;
            this.mButtonRemoveCredential.Click += new System.EventHandler(this.ButtonRemoveCredential_Click);
            // 
            // mGBSetCreds
            // 
            this.mGBSetCreds.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.mGBSetCreds.Controls.Add(this.mComboBoxRobotIndex);
            this.mGBSetCreds.Controls.Add(this.mLabelCredentialType);
            this.mGBSetCreds.Controls.Add(this.mLabelSetOutputStatus);
            this.mGBSetCreds.Controls.Add(this.mLabelColon4);
            this.mGBSetCreds.Controls.Add(this.mButtonAddCredential);
            this.mGBSetCreds.Controls.Add(this.mLabelUserName);
            this.mGBSetCreds.Controls.Add(this.mLabelColon6);
            this.mGBSetCreds.Controls.Add(this.mLabelWorkgroup);
            this.mGBSetCreds.Controls.Add(this.mLabelColon3);
            this.mGBSetCreds.Controls.Add(this.mLabelColon2);
            this.mGBSetCreds.Controls.Add(this.mComboBoxCredentialType);
            this.mGBSetCreds.Controls.Add(this.mLabelDomain);
            this.mGBSetCreds.Controls.Add(this.mLabelColon5);
            this.mGBSetCreds.Controls.Add(this.mTextboxDomain);
            this.mGBSetCreds.Controls.Add(this.mLabelColon1);
            this.mGBSetCreds.Controls.Add(this.mTextboxWorkgroup);
            this.mGBSetCreds.Controls.Add(this.mLabelPassword);
            this.mGBSetCreds.Controls.Add(this.mTextboxUserName);
            this.mGBSetCreds.Controls.Add(this.mLabelRobotIndex);
            this.mGBSetCreds.Controls.Add(this.mTextboxPassword);
            this.mGBSetCreds.Location = new Point(6, 278);
            this.mGBSetCreds.Name = "mGBSetCreds";
            this.mGBSetCreds.Size = new Size(569, 320);
            this.mGBSetCreds.TabIndex = 41;
            this.mGBSetCreds.TabStop = false;
            this.mGBSetCreds.Text = "Credential Details";
            // 
            // mComboBoxRobotIndex
            // 
            this.mComboBoxRobotIndex.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mComboBoxRobotIndex.DropDownStyle = ComboBoxStyle.DropDownList;
            this.mComboBoxRobotIndex.Enabled = false;
            this.mComboBoxRobotIndex.FormattingEnabled = true;
            this.mComboBoxRobotIndex.Location = new Point(155, 240);
            this.mComboBoxRobotIndex.Name = "mComboBoxRobotIndex";
            this.mComboBoxRobotIndex.Size = new Size(403, 21);
            this.mComboBoxRobotIndex.TabIndex = 24;
            // 
            // mLabelCredentialType
            // 
            this.mLabelCredentialType.AutoSize = true;
            this.mLabelCredentialType.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelCredentialType.ForeColor = Color.DarkBlue;
            this.mLabelCredentialType.Location = new Point(6, 26);
            this.mLabelCredentialType.Name = "mLabelCredentialType";
            this.mLabelCredentialType.Size = new Size(84, 18);
            this.mLabelCredentialType.TabIndex = 17;
            this.mLabelCredentialType.Text = "Credential";
            // 
            // mLabelSetOutputStatus
            // 
            this.mLabelSetOutputStatus.AutoSize = true;
            this.mLabelSetOutputStatus.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelSetOutputStatus.ForeColor = Color.DarkGreen;
            this.mLabelSetOutputStatus.Location = new Point(6, 280);
            this.mLabelSetOutputStatus.MaximumSize = new Size(470, 0);
            this.mLabelSetOutputStatus.Name = "mLabelSetOutputStatus";
            this.mLabelSetOutputStatus.Size = new Size(111, 15);
            this.mLabelSetOutputStatus.TabIndex = 26;
            this.mLabelSetOutputStatus.Text = "Successfully Saved";
            // 
            // mLabelColon4
            // 
            this.mLabelColon4.AutoSize = true;
            this.mLabelColon4.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelColon4.Location = new Point(116, 153);
            this.mLabelColon4.Name = "mLabelColon4";
            this.mLabelColon4.Size = new Size(11, 15);
            this.mLabelColon4.TabIndex = 32;
            this.mLabelColon4.Text = ":";
            // 
            // mButtonAddCredential
            // 
            this.mButtonAddCredential.Anchor = AnchorStyles.Right;
            this.mButtonAddCredential.BackColor = Color.DarkBlue;
            this.mButtonAddCredential.ForeColor = SystemColors.HighlightText;
            this.mButtonAddCredential.Location = new Point(483, 277);
            this.mButtonAddCredential.Name = "mButtonAddCredential";
            this.mButtonAddCredential.Size = new Size(75, 30);
            this.mButtonAddCredential.TabIndex = 25;
            this.mButtonAddCredential.Text = "Add";
            this.mButtonAddCredential.UseVisualStyleBackColor = false;
            this.mButtonAddCredential.Click += new System.EventHandler(this.ButtonAddCredential_Click);
            // 
            // mLabelUserName
            // 
            this.mLabelUserName.AutoSize = true;
            this.mLabelUserName.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelUserName.ForeColor = Color.DarkBlue;
            this.mLabelUserName.Location = new Point(6, 109);
            this.mLabelUserName.Name = "mLabelUserName";
            this.mLabelUserName.Size = new Size(88, 18);
            this.mLabelUserName.TabIndex = 23;
            this.mLabelUserName.Text = "UserName";
            // 
            // mLabelColon6
            // 
            this.mLabelColon6.AutoSize = true;
            this.mLabelColon6.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelColon6.Location = new Point(116, 239);
            this.mLabelColon6.Name = "mLabelColon6";
            this.mLabelColon6.Size = new Size(11, 15);
            this.mLabelColon6.TabIndex = 39;
            this.mLabelColon6.Text = ":";
            // 
            // mLabelWorkgroup
            // 
            this.mLabelWorkgroup.AutoSize = true;
            this.mLabelWorkgroup.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelWorkgroup.ForeColor = Color.DarkBlue;
            this.mLabelWorkgroup.Location = new Point(6, 195);
            this.mLabelWorkgroup.Name = "mLabelWorkgroup";
            this.mLabelWorkgroup.Size = new Size(92, 18);
            this.mLabelWorkgroup.TabIndex = 34;
            this.mLabelWorkgroup.Text = "Workgroup";
            // 
            // mLabelColon3
            // 
            this.mLabelColon3.AutoSize = true;
            this.mLabelColon3.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelColon3.Location = new Point(116, 109);
            this.mLabelColon3.Name = "mLabelColon3";
            this.mLabelColon3.Size = new Size(11, 15);
            this.mLabelColon3.TabIndex = 31;
            this.mLabelColon3.Text = ":";
            // 
            // mLabelColon2
            // 
            this.mLabelColon2.AutoSize = true;
            this.mLabelColon2.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelColon2.Location = new Point(116, 69);
            this.mLabelColon2.Name = "mLabelColon2";
            this.mLabelColon2.Size = new Size(11, 15);
            this.mLabelColon2.TabIndex = 30;
            this.mLabelColon2.Text = ":";
            // 
            // mComboBoxCredentialType
            // 
            this.mComboBoxCredentialType.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mComboBoxCredentialType.DropDownStyle = ComboBoxStyle.DropDownList;
            this.mComboBoxCredentialType.FormattingEnabled = true;
            this.mComboBoxCredentialType.Location = new Point(155, 30);
            this.mComboBoxCredentialType.Name = "mComboBoxCredentialType";
            this.mComboBoxCredentialType.Size = new Size(403, 21);
            this.mComboBoxCredentialType.TabIndex = 19;
            this.mComboBoxCredentialType.SelectedIndexChanged += new System.EventHandler(this.ComboBoxCredentialType_SelectedIndexChanged);
            // 
            // mLabelDomain
            // 
            this.mLabelDomain.AutoSize = true;
            this.mLabelDomain.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelDomain.ForeColor = Color.DarkBlue;
            this.mLabelDomain.Location = new Point(6, 67);
            this.mLabelDomain.Margin = new Padding(2, 0, 2, 0);
            this.mLabelDomain.Name = "mLabelDomain";
            this.mLabelDomain.Size = new Size(66, 18);
            this.mLabelDomain.TabIndex = 26;
            this.mLabelDomain.Text = "Domain";
            // 
            // mLabelColon5
            // 
            this.mLabelColon5.AutoSize = true;
            this.mLabelColon5.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelColon5.Location = new Point(116, 197);
            this.mLabelColon5.Name = "mLabelColon5";
            this.mLabelColon5.Size = new Size(11, 15);
            this.mLabelColon5.TabIndex = 36;
            this.mLabelColon5.Text = ":";
            // 
            // mTextboxDomain
            // 
            this.mTextboxDomain.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mTextboxDomain.Location = new Point(155, 69);
            this.mTextboxDomain.Margin = new Padding(2);
            this.mTextboxDomain.Name = "mTextboxDomain";
            this.mTextboxDomain.Size = new Size(403, 20);
            this.mTextboxDomain.TabIndex = 20;
            // 
            // mLabelColon1
            // 
            this.mLabelColon1.AutoSize = true;
            this.mLabelColon1.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelColon1.Location = new Point(116, 29);
            this.mLabelColon1.Name = "mLabelColon1";
            this.mLabelColon1.Size = new Size(11, 15);
            this.mLabelColon1.TabIndex = 29;
            this.mLabelColon1.Text = ":";
            // 
            // mTextboxWorkgroup
            // 
            this.mTextboxWorkgroup.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mTextboxWorkgroup.Location = new Point(155, 196);
            this.mTextboxWorkgroup.Name = "mTextboxWorkgroup";
            this.mTextboxWorkgroup.Size = new Size(403, 20);
            this.mTextboxWorkgroup.TabIndex = 23;
            this.mTextboxWorkgroup.Enter += new System.EventHandler(this.TextboxWorkgroup_Enter);
            this.mTextboxWorkgroup.Leave += new System.EventHandler(this.TextboxWorkgroup_Leave);
            // 
            // mLabelPassword
            // 
            this.mLabelPassword.AutoSize = true;
            this.mLabelPassword.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelPassword.ForeColor = Color.DarkBlue;
            this.mLabelPassword.Location = new Point(6, 151);
            this.mLabelPassword.Name = "mLabelPassword";
            this.mLabelPassword.Size = new Size(83, 18);
            this.mLabelPassword.TabIndex = 18;
            this.mLabelPassword.Text = "Password";
            // 
            // mTextboxUserName
            // 
            this.mTextboxUserName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mTextboxUserName.Location = new Point(155, 110);
            this.mTextboxUserName.Name = "mTextboxUserName";
            this.mTextboxUserName.Size = new Size(403, 20);
            this.mTextboxUserName.TabIndex = 21;
            // 
            // mLabelRobotIndex
            // 
            this.mLabelRobotIndex.AutoSize = true;
            this.mLabelRobotIndex.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.mLabelRobotIndex.ForeColor = Color.DarkBlue;
            this.mLabelRobotIndex.Location = new Point(6, 239);
            this.mLabelRobotIndex.Name = "mLabelRobotIndex";
            this.mLabelRobotIndex.Size = new Size(98, 18);
            this.mLabelRobotIndex.TabIndex = 38;
            this.mLabelRobotIndex.Text = "Robot Index";
            // 
            // mTextboxPassword
            // 
            this.mTextboxPassword.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mTextboxPassword.Location = new Point(155, 153);
            this.mTextboxPassword.Name = "mTextboxPassword";
            this.mTextboxPassword.PasswordChar = '*';
            this.mTextboxPassword.Size = new Size(403, 20);
            this.mTextboxPassword.TabIndex = 22;
            this.mTextboxPassword.UseSystemPasswordChar = true;
            // 
            // mTabControlMain
            // 
            this.mTabControlMain.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.mTabControlMain.Controls.Add(this.mTabPageGetCreds);
            this.mTabControlMain.Location = new Point(9, 9);
            this.mTabControlMain.Name = "mTabControlMain";
            this.mTabControlMain.SelectedIndex = 0;
            this.mTabControlMain.Size = new Size(590, 630);
            this.mTabControlMain.TabIndex = 9;
            // 
            // CredentialManagerForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(607, 646);
            this.Controls.Add(this.mTabControlMain);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Location = new Point(5, 5);
            this.Name = "CredentialManagerForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "Torrovio RPA Service Credential Manager";
            this.Load += new System.EventHandler(this.CredentialManagerForm_Load);
            this.mTabPageGetCreds.ResumeLayout(false);
            this.mGBAllCreds.ResumeLayout(false);
            this.mGBAllCreds.PerformLayout();
            ((ISupportInitialize)this.mDataGridEntries).EndInit();
            this.mGBSetCreds.ResumeLayout(false);
            this.mGBSetCreds.PerformLayout();
            this.mTabControlMain.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
