using System;
using System.Diagnostics;
using System.Windows.Forms;
using RaltaRix.Services;

namespace RaltaRix
{
    /// <summary>
    /// Shows the settings of one event log instance and writes each change the user makes back to
    /// it. A change the instance refuses is reported through EventLogPropertyException; the Delete
    /// button raises EventLogDeleted, and the handler deletes the log.
    /// </summary>
    public class EventLogProperties : System.Windows.Forms.UserControl
    {
        public delegate void EventLogPropertyExceptionHandler(object sender, Exception ex);

        public delegate void EventLogDeletedHandler(object sender);

        public event EventLogPropertyExceptionHandler EventLogPropertyException;

        public event EventLogDeletedHandler EventLogDeleted;

        #region Members

        private System.ComponentModel.Container components = null;
        private TableLayoutPanel pnlLayout;
        private Label lblLogName;
        private Label lblSource;
        private Label lblMachineName;
        private CheckBox chkEnabled;
        private ComboBox cboLogLevel;
        private NumericUpDown numMaximumKilobytes;
        private ComboBox cboOverflowAction;
        private NumericUpDown numRetentionDays;
        private Button btnDelete;

        private IEventLoggingService mService;
        private EventLogInstance mInstance;
        // Set while the controls are filled from the instance, so that filling writes nothing back.
        private bool mLoading;

        #endregion

        public EventLogProperties()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The event logging service the edited log belongs to.
        /// </summary>
        public IEventLoggingService Service
        {
            get { return mService; }
            set { mService = value; }
        }

        /// <summary>
        /// Makes the instance the one edited; with loadValues the controls show its settings,
        /// otherwise they keep theirs.
        /// </summary>
        public void SetEventLogInstance(EventLogInstance instance, bool loadValues)
        {
            mInstance = instance;
            if (loadValues)
                LoadValues();
        }

        /// <summary>
        /// The instance being edited, with every change made so far. Throws when there is none or
        /// its log has been deleted.
        /// </summary>
        public EventLogInstance GetEventLogInstance()
        {
            if (mInstance == null)
                throw new InvalidOperationException("No event log instance has been set.");
            if (mInstance.Deleted)
                throw new InvalidOperationException(string.Format("The event log '{0}' has been deleted.", mInstance.Descriptor.LogName));
            return mInstance;
        }

        private void LoadValues()
        {
            mLoading = true;
            try
            {
                bool hasInstance = mInstance != null;
                lblLogName.Text = hasInstance ? mInstance.Name : string.Empty;
                lblSource.Text = hasInstance ? mInstance.Source : string.Empty;
                lblMachineName.Text = hasInstance ? mInstance.MachineName : string.Empty;
                pnlLayout.Enabled = hasInstance;
                if (!hasInstance)
                    return;

                chkEnabled.Checked = mInstance.Enabled;
                cboLogLevel.SelectedItem = mInstance.LogLevel;
                numMaximumKilobytes.Value = Math.Max(numMaximumKilobytes.Minimum, Math.Min(numMaximumKilobytes.Maximum, mInstance.MaximumKilobytes));
                cboOverflowAction.SelectedItem = mInstance.OverflowAction;
                numRetentionDays.Value = Math.Max(numRetentionDays.Minimum, Math.Min(numRetentionDays.Maximum, mInstance.MinimumRetentionDays));
                numRetentionDays.Enabled = mInstance.OverflowAction == OverflowAction.OverwriteOlder;
            }
            finally
            {
                mLoading = false;
            }
        }

        /// <summary>
        /// Writes one changed setting to the instance; a failure goes to EventLogPropertyException.
        /// </summary>
        private void Apply(Action<EventLogInstance> change)
        {
            if (mLoading || mInstance == null)
                return;

            try
            {
                change(mInstance);
            }
            catch (Exception ex)
            {
                if (EventLogPropertyException != null)
                    EventLogPropertyException(this, ex);
            }
            LoadValues();
        }

        private void chkEnabled_CheckedChanged(object sender, EventArgs e)
        {
            Apply(instance => instance.Enabled = chkEnabled.Checked);
        }

        private void cboLogLevel_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboLogLevel.SelectedItem != null)
                Apply(instance => instance.LogLevel = (EventLogEntryType)cboLogLevel.SelectedItem);
        }

        private void numMaximumKilobytes_ValueChanged(object sender, EventArgs e)
        {
            Apply(instance => instance.MaximumKilobytes = (long)numMaximumKilobytes.Value);
        }

        private void cboOverflowAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cboOverflowAction.SelectedItem != null)
                Apply(instance => instance.OverflowAction = (OverflowAction)cboOverflowAction.SelectedItem);
        }

        private void numRetentionDays_ValueChanged(object sender, EventArgs e)
        {
            Apply(instance => instance.MinimumRetentionDays = (int)numRetentionDays.Value);
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (mInstance == null)
                return;

            try
            {
                if (EventLogDeleted != null)
                    EventLogDeleted(this);
            }
            catch (Exception ex)
            {
                if (EventLogPropertyException != null)
                    EventLogPropertyException(this, ex);
            }
            LoadValues();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private static Label AddRow(TableLayoutPanel panel, string caption, Control control)
        {
            var label = new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left };
            control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            panel.Controls.Add(label);
            panel.Controls.Add(control);
            return label;
        }

        private void InitializeComponent()
        {
            this.pnlLayout = new TableLayoutPanel();
            this.lblLogName = new Label();
            this.lblSource = new Label();
            this.lblMachineName = new Label();
            this.chkEnabled = new CheckBox();
            this.cboLogLevel = new ComboBox();
            this.numMaximumKilobytes = new NumericUpDown();
            this.cboOverflowAction = new ComboBox();
            this.numRetentionDays = new NumericUpDown();
            this.btnDelete = new Button();
            this.pnlLayout.SuspendLayout();
            this.SuspendLayout();

            this.pnlLayout.ColumnCount = 2;
            this.pnlLayout.Dock = DockStyle.Fill;
            this.pnlLayout.Name = "pnlLayout";

            this.lblLogName.AutoSize = true;
            this.lblSource.AutoSize = true;
            this.lblMachineName.AutoSize = true;

            this.chkEnabled.Text = "Logging enabled";
            this.chkEnabled.CheckedChanged += new EventHandler(this.chkEnabled_CheckedChanged);

            this.cboLogLevel.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboLogLevel.Items.AddRange(new object[] {
                EventLogEntryType.Error, EventLogEntryType.Warning, EventLogEntryType.Information,
                EventLogEntryType.SuccessAudit, EventLogEntryType.FailureAudit });
            this.cboLogLevel.SelectedIndexChanged += new EventHandler(this.cboLogLevel_SelectedIndexChanged);

            // The event log keeps its size in steps of 64 KB.
            this.numMaximumKilobytes.Minimum = 64;
            this.numMaximumKilobytes.Maximum = 4194240;
            this.numMaximumKilobytes.Increment = 64;
            this.numMaximumKilobytes.ValueChanged += new EventHandler(this.numMaximumKilobytes_ValueChanged);

            this.cboOverflowAction.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cboOverflowAction.Items.AddRange(new object[] {
                OverflowAction.OverwriteAsNeeded, OverflowAction.OverwriteOlder, OverflowAction.DoNotOverwrite });
            this.cboOverflowAction.SelectedIndexChanged += new EventHandler(this.cboOverflowAction_SelectedIndexChanged);

            this.numRetentionDays.Minimum = 1;
            this.numRetentionDays.Maximum = 365;
            this.numRetentionDays.ValueChanged += new EventHandler(this.numRetentionDays_ValueChanged);

            this.btnDelete.Text = "Delete Log";
            this.btnDelete.Click += new EventHandler(this.btnDelete_Click);

            AddRow(this.pnlLayout, "Log name:", this.lblLogName);
            AddRow(this.pnlLayout, "Source:", this.lblSource);
            AddRow(this.pnlLayout, "Machine:", this.lblMachineName);
            AddRow(this.pnlLayout, string.Empty, this.chkEnabled);
            AddRow(this.pnlLayout, "Log level:", this.cboLogLevel);
            AddRow(this.pnlLayout, "Maximum size (KB):", this.numMaximumKilobytes);
            AddRow(this.pnlLayout, "When full:", this.cboOverflowAction);
            AddRow(this.pnlLayout, "Keep events (days):", this.numRetentionDays);
            AddRow(this.pnlLayout, string.Empty, this.btnDelete);
            this.btnDelete.Anchor = AnchorStyles.Right;

            this.Controls.Add(this.pnlLayout);
            this.Name = "EventLogProperties";
            this.pnlLayout.ResumeLayout(false);
            this.pnlLayout.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
