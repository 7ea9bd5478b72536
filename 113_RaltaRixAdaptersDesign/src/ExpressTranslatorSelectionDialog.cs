using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Lists the translators of the store that fit an Express target's native type and version, and
    /// lets the user choose the one to load.
    /// </summary>
    public class ExpressTranslatorSelectionDialog : Form
    {
        private ListView lvTranslators;
        private ColumnHeader colName;
        private ColumnHeader colVersion;
        private ColumnHeader colAuthor;
        private Label lblMessage;
        private Button btnOK;
        private Button btnCancel;

        protected ExpressTranslatorSelectionDialog(IEnumerable<IExpressTranslatorEntry> entries)
        {
            InitializeComponent();

            lvTranslators.BeginUpdate();
            try
            {
                foreach (IExpressTranslatorEntry entry in entries)
                {
                    ListViewItem lvItem = lvTranslators.Items.Add(entry.Name);
                    lvItem.SubItems.Add(entry.Version?.ToString() ?? string.Empty);
                    lvItem.SubItems.Add(entry.Author ?? string.Empty);
                    lvItem.Tag = entry;
                }

                if (lvTranslators.Items.Count > 0)
                    lvTranslators.Items[0].Selected = true;
            }
            finally
            {
                lvTranslators.EndUpdate();
            }
        }

        /// <summary>The entry of the selected row; null when no row is selected.</summary>
        public IExpressTranslatorEntry SelectedEntry
        {
            get { return lvTranslators.SelectedItems.Count > 0 ? (IExpressTranslatorEntry)lvTranslators.SelectedItems[0].Tag : null; }
        }

        /// <summary>
        /// Asks the user which of the store's translators for the target's native type to load.
        /// </summary>
        /// <returns>The chosen entry; null when the store has none for the target or the user cancels.</returns>
        public static IExpressTranslatorEntry ChooseTranslator(IServiceProvider serviceProvider, IExpressTarget target)
        {
            if (serviceProvider == null || target == null || string.IsNullOrEmpty(target.NativeControlTypeName) || target.NativeControlVersion == null)
                return null;

            IExpressTranslatorStore store = serviceProvider.GetService<IExpressTranslatorStore>();
            if (store == null)
                return null;

            List<IExpressTranslatorEntry> entries = store.GetMatchingEntries(target.NativeControlTypeName, target.NativeControlVersion).ToList();
            if (entries.Count == 0)
                return null;

            IUIService uiService = serviceProvider.GetService<IUIService>();
            using (ExpressTranslatorSelectionDialog dialog = new ExpressTranslatorSelectionDialog(entries))
            {
                DialogResult result = uiService != null
                    ? dialog.ShowDialog(uiService.GetDialogOwnerWindow())
                    : dialog.ShowDialog();
                return result == DialogResult.OK ? dialog.SelectedEntry : null;
            }
        }

        private void lvTranslators_SelectedIndexChanged(object sender, EventArgs e)
        {
            btnOK.Enabled = lvTranslators.SelectedItems.Count > 0;
        }

        private void lvTranslators_ItemActivate(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.lvTranslators = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colVersion = new System.Windows.Forms.ColumnHeader();
            this.colAuthor = new System.Windows.Forms.ColumnHeader();
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(10, 9);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(469, 20);
            this.lblMessage.Text = "Choose the translator to load for this control.";
            // 
            // lvTranslators
            // 
            this.lvTranslators.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvTranslators.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName,
            this.colVersion,
            this.colAuthor});
            this.lvTranslators.FullRowSelect = true;
            this.lvTranslators.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvTranslators.HideSelection = false;
            this.lvTranslators.Location = new System.Drawing.Point(10, 32);
            this.lvTranslators.MultiSelect = false;
            this.lvTranslators.Name = "lvTranslators";
            this.lvTranslators.Size = new System.Drawing.Size(469, 156);
            this.lvTranslators.TabIndex = 1;
            this.lvTranslators.UseCompatibleStateImageBehavior = false;
            this.lvTranslators.View = System.Windows.Forms.View.Details;
            this.lvTranslators.SelectedIndexChanged += new System.EventHandler(this.lvTranslators_SelectedIndexChanged);
            this.lvTranslators.ItemActivate += new System.EventHandler(this.lvTranslators_ItemActivate);
            // 
            // colName
            // 
            this.colName.Text = "Translator";
            this.colName.Width = 250;
            // 
            // colVersion
            // 
            this.colVersion.Text = "Version";
            this.colVersion.Width = 90;
            // 
            // colAuthor
            // 
            this.colAuthor.Text = "Author";
            this.colAuthor.Width = 120;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(323, 196);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "&Load";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(404, 196);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            // 
            // ExpressTranslatorSelectionDialog
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(489, 228);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lvTranslators);
            this.Controls.Add(this.lblMessage);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimizeBox = false;
            this.MaximizeBox = false;
            this.Name = "ExpressTranslatorSelectionDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Translator";
            this.ResumeLayout(false);
        }
    }
}
