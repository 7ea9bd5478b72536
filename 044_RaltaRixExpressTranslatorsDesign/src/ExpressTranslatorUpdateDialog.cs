/*
 * Lets the user pick which translator updates to apply. ChooseUpdates builds the dialog, whose
 * constructor computes each entry's signature status and adds one checkable row per entry, with
 * the entry kept in the row's Tag. Ticking a row writes straight back to that entry's Selected
 * flag, so the caller reads the choices from its own list after the dialog closes. Closing with OK
 * while a checked row is unsigned or has an invalid signature raises a Yes/No prompt that can keep
 * the dialog open.
 */
using RaltaRix.Adapters.Design.ExpressTranslators;
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaltaRix.ExpressTranslators.Design
{
    public class ExpressTranslatorUpdateDialog : Form
    {
        private IUIService mUIService;

        /// <summary>
        /// Protected; ChooseUpdates creates the instance. As a side effect it writes each entry's
        /// SignatureStatus, which OnClosing later reads. Rows are added between BeginUpdate and
        /// EndUpdate, and EndUpdate sits in finally so the list redraws even if an entry throws.
        /// </summary>
        protected ExpressTranslatorUpdateDialog(IServiceProvider serviceProvider, IList<ExpressTranslatorUpdateEntry> entries)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            InitializeComponent();

            mUIService = serviceProvider.GetService<IUIService>(true);
            ITypeResolutionService typeResolutionService = serviceProvider.GetService<ITypeResolutionService>(true);

            lvTranslators.BeginUpdate();
            try
            {
                foreach (ExpressTranslatorUpdateEntry entry in entries)
                {
                    entry.Entry.SignatureStatus = SignatureHelper.GetSignatureStatus(entry.Entry.FileLocation, serviceProvider);
                    string simpleTargetTypeName = SimplifyTargetTypeName(entry.TargetTypeName, typeResolutionService);

                    ListViewItem lvItem = lvTranslators.Items.Add(simpleTargetTypeName);
                    lvItem.SubItems.Add(entry.CurrentVersion);
                    // The row's cells are type name, current version, an arrow separator, new
                    // version and signature text, matching the five column headers in order.
                    lvItem.SubItems.Add("->");
                    lvItem.SubItems.Add(entry.NewVersion);
                    lvItem.SubItems.Add(SignatureHelper.GetSignatureStatusText(entry.Entry.SignatureStatus));
                    lvItem.Checked = entry.Selected;
                    lvItem.Tag = entry;
                }

                // Selects and focuses the first row when one exists. An empty list gets no
                // selection.
                if (lvTranslators.Items.Count > 0)
                {
                    lvTranslators.Items[0].Selected = true;
                    lvTranslators.Focus();
                }
            }
            finally
            {
                lvTranslators.EndUpdate();
            }
        }

        /// <summary>
        /// Returns false without showing anything when entries is null, and false when the dialog
        /// ends with Cancel. The Do NOT Update button and the window's close box both give Cancel.
        /// Any other result returns true, and the user's choices are the Selected flags on the
        /// entries.
        /// </summary>
        public static bool ChooseUpdates(IServiceProvider serviceProvider, IList<ExpressTranslatorUpdateEntry> entries)
        {
            if (entries == null)
            {
                return false;
            }

            IUIService uiService = serviceProvider.GetService<IUIService>(true);

            using (ExpressTranslatorUpdateDialog dialog = new ExpressTranslatorUpdateDialog(serviceProvider, entries))
            {
                if (dialog.ShowDialog(uiService.GetDialogOwnerWindow()) == DialogResult.Cancel)
                {
                    return false;
                }

                return true;
            }
        }

        [Obsolete]
        protected override void OnClosing(CancelEventArgs e)
        {
            // Prompts only when closing with OK and at least one row checked. The loop stops at
            // the first checked entry that is unsigned or has an invalid signature. Answering No
            // cancels the close, so the user can change the selection.
            if (DialogResult == DialogResult.OK && lvTranslators.CheckedItems.Count > 0)
            {
                bool promptForUnsignedOrInvalid = false;
                foreach (ListViewItem lvItem in lvTranslators.CheckedItems)
                {
                    ExpressTranslatorUpdateEntry entry = (ExpressTranslatorUpdateEntry)lvItem.Tag;
                    if (entry.Entry.SignatureStatus == SignatureStatus.NotSigned ||
                        entry.Entry.SignatureStatus == SignatureStatus.Invalid)
                    {
                        promptForUnsignedOrInvalid = true;
                        break;
                    }
                }

                if (promptForUnsignedOrInvalid)
                {
                    DialogResult result = mUIService.ShowMessage(
                        "One or more of the items selected to update are not signed or have an invalid signature.  Do you wish to proceed with the update?", 
                        "Confirmation",
                        MessageBoxButtons.YesNo);

                    if (result == DialogResult.No)
                    {
                        e.Cancel = true;
                    }
                }
            }

            base.OnClosing(e);
        }

		/// <summary>
		/// Resolves the name without throwing. A resolved type yields its short Name, so "A.B.Grid"
		/// gives "Grid". Otherwise the given text is shown unchanged.
		/// </summary>
		private string SimplifyTargetTypeName(string targetTypeName, ITypeResolutionService typeResolutionService)
        {
            Type targetType = typeResolutionService.GetType(targetTypeName, false);
            if (targetType == null)
            {
                return targetTypeName;
            }

            return targetType.Name;
        }

        /// <summary>
        /// Copies each checkbox state into the entry held in the row's Tag, so the caller's list
        /// reflects the final choice.
        /// </summary>
        private void lvTranslators_ItemChecked(object sender, ItemCheckedEventArgs e)
        {
            ((ExpressTranslatorUpdateEntry)e.Item.Tag).Selected = e.Item.Checked;
        }

        #region Component Designer

        private IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lvTranslators = new System.Windows.Forms.ListView();
            this.colTargetType = new System.Windows.Forms.ColumnHeader();
            this.colFromVersion = new System.Windows.Forms.ColumnHeader();
            this.colSep = new System.Windows.Forms.ColumnHeader();
            this.colNewVersion = new System.Windows.Forms.ColumnHeader();
            this.colSignature = new System.Windows.Forms.ColumnHeader();
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.btnNoUpdate = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvTranslators
            // 
            this.lvTranslators.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvTranslators.CheckBoxes = true;
            this.lvTranslators.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colTargetType,
            this.colFromVersion,
            this.colSep,
            this.colNewVersion,
            this.colSignature});
            this.lvTranslators.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvTranslators.HideSelection = false;
            this.lvTranslators.Location = new System.Drawing.Point(10, 12);
            this.lvTranslators.Name = "lvTranslators";
            this.lvTranslators.ShowItemToolTips = true;
            this.lvTranslators.Size = new System.Drawing.Size(469, 156);
            this.lvTranslators.TabIndex = 1;
            this.lvTranslators.UseCompatibleStateImageBehavior = false;
            this.lvTranslators.View = System.Windows.Forms.View.Details;
            this.lvTranslators.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lvTranslators_ItemChecked);
            // 
            // colTargetType
            // 
            this.colTargetType.Text = "Target Type";
            this.colTargetType.Width = 150;
            // 
            // colFromVersion
            // 
            this.colFromVersion.Text = "Current Version";
            this.colFromVersion.Width = 90;
            // 
            // colSep
            // 
            this.colSep.Text = "";
            this.colSep.Width = 40;
            // 
            // colNewVersion
            // 
            this.colNewVersion.Text = "New Version";
            this.colNewVersion.Width = 90;
            // 
            // colSignature
            // 
            this.colSignature.Text = "Signature";
            this.colSignature.Width = 91;
            // 
            // lblMessage
            // 
            this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblMessage.Location = new System.Drawing.Point(14, 171);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(463, 36);
            this.lblMessage.TabIndex = 6;
            this.lblMessage.Text = "Newer versions of UI Connectors and/or Extensions have been found.  Select the it" +
                "ems to update.";
            // 
            // btnUpdate
            // 
            this.btnUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUpdate.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnUpdate.Location = new System.Drawing.Point(17, 214);
            this.btnUpdate.Name = "btnUpdate";
            this.btnUpdate.Size = new System.Drawing.Size(228, 23);
            this.btnUpdate.TabIndex = 7;
            this.btnUpdate.Text = "&Update Selected Items";
            this.btnUpdate.UseVisualStyleBackColor = true;
            // 
            // btnNoUpdate
            // 
            this.btnNoUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNoUpdate.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnNoUpdate.Location = new System.Drawing.Point(251, 214);
            this.btnNoUpdate.Name = "btnNoUpdate";
            this.btnNoUpdate.Size = new System.Drawing.Size(228, 23);
            this.btnNoUpdate.TabIndex = 8;
            this.btnNoUpdate.Text = "Do &NOT Update";
            this.btnNoUpdate.UseVisualStyleBackColor = true;
            // 
            // ExpressTranslatorUpdateDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(489, 247);
            this.Controls.Add(this.btnNoUpdate);
            this.Controls.Add(this.btnUpdate);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.lvTranslators);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ExpressTranslatorUpdateDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Update UI Connectors and Extensions";
            this.ResumeLayout(false);

        }

        #endregion

        #endregion

        private ListView lvTranslators;
        private ColumnHeader colTargetType;
        private ColumnHeader colFromVersion;
        private ColumnHeader colSep;
        private Label lblMessage;
        private Button btnUpdate;
        private Button btnNoUpdate;
        private ColumnHeader colNewVersion;
        private ColumnHeader colSignature;
    }
}
