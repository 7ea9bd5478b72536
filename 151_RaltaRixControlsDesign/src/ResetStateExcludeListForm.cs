/*
 * Two-list dialog that moves component names between an "available" list box and an "excluded"
 * list box. The constructor fills both boxes from the caller's lists and removes each excluded
 * name from the available box. Pressing OK clears those same caller-owned List instances and
 * refills them from the boxes, which is how the caller reads ExcludedComponentCollection after
 * ShowDialog. Cancel leaves the lists as they were passed in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace RaltaRix.Controls.Design
{
	[DesignerCategory("Code")]
	public class ResetStateExcludeListForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label mLabel1;
    	private System.Windows.Forms.Label mLabel2;
        private System.Windows.Forms.Button mBtnAdd;
		private System.Windows.Forms.Button mBtnRemove;
	    private System.Windows.Forms.Button mBtnAddAll;
		private System.Windows.Forms.Button mBtnRemoveAll;
		private System.Windows.Forms.Button mBtnOk;
		private System.Windows.Forms.Button mBtnCancel;
		private System.Windows.Forms.ListBox mLbComponents;
		private System.Windows.Forms.ListBox mLbExcluded;

        /// <summary>
        /// This container is never assigned, so it stays null and the null-conditional in Dispose
        /// skips it.
        /// </summary>
        private readonly Container mComponents = null;

		public ResetStateExcludeListForm(List<string> components, 
			List<string> excludedComponents)
		{
			InitializeComponent();

			ComponentCollection = components;
			ExcludedComponentCollection = excludedComponents;

			foreach(string s in components)
				mLbComponents.Items.Add(s);

			// Remove drops the first matching name from the available box. An excluded name that
			// is not among the components still appears in the excluded box.
			if(ExcludedComponentCollection.Count > 0)
			{
				foreach(string s in excludedComponents)
				{
					mLbExcluded.Items.Add(s);
					mLbComponents.Items.Remove(s);
				}
			}
		}

		#region Properties

		/// <summary>
		/// Both properties keep references to the caller's lists rather than copies, so the OK
		/// handler's changes are visible to the caller.
		/// </summary>
		public List<string> ComponentCollection { get; set; } 
		public List<string> ExcludedComponentCollection { get; set; } 

		#endregion Properties

		#region Protected Methods
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				mComponents?.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion Protected Methods

		#region Private Code Grabbed From WinForms Designer

		private void InitializeComponent()
		{
            mLbComponents = new System.Windows.Forms.ListBox();
            mLbExcluded = new System.Windows.Forms.ListBox();
            mBtnAdd = new System.Windows.Forms.Button();
            mBtnRemove = new System.Windows.Forms.Button();
            mBtnAddAll = new System.Windows.Forms.Button();
            mBtnRemoveAll = new System.Windows.Forms.Button();
            mBtnOk = new System.Windows.Forms.Button();
            mBtnCancel = new System.Windows.Forms.Button();
            mLabel1 = new System.Windows.Forms.Label();
            mLabel2 = new System.Windows.Forms.Label();
            SuspendLayout();
            // 
            // mlbComponents
            // 
            mLbComponents.Location = new System.Drawing.Point(24, 40);
            mLbComponents.Name = "mlbComponents";
            mLbComponents.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            mLbComponents.Size = new System.Drawing.Size(184, 264);
            mLbComponents.Sorted = true;
            mLbComponents.TabIndex = 3;
            // 
            // mLbExcluded
            // 
            mLbExcluded.Location = new System.Drawing.Point(280, 40);
            mLbExcluded.Name = "lbExcluded";
            mLbExcluded.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            mLbExcluded.Size = new System.Drawing.Size(184, 264);
            mLbExcluded.Sorted = true;
            mLbExcluded.TabIndex = 5;
            // 
            // mBtnAdd
            // 
            mBtnAdd.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            mBtnAdd.Location = new System.Drawing.Point(224, 96);
            mBtnAdd.Name = "btnAdd";
            mBtnAdd.Size = new System.Drawing.Size(40, 23);
            mBtnAdd.TabIndex = 6;
            mBtnAdd.Text = ">";
            mBtnAdd.Click += new System.EventHandler(btnAdd_Click);
            // 
            // mBtnRemove
            // 
            mBtnRemove.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            mBtnRemove.Location = new System.Drawing.Point(224, 128);
            mBtnRemove.Name = "btnRemove";
            mBtnRemove.Size = new System.Drawing.Size(40, 23);
            mBtnRemove.TabIndex = 7;
            mBtnRemove.Text = "<";
            mBtnRemove.Click += new System.EventHandler(btnRemove_Click);
            // 
            // mBtnAddAll
            // 
            mBtnAddAll.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            mBtnAddAll.Location = new System.Drawing.Point(224, 184);
            mBtnAddAll.Name = "btnAddAll";
            mBtnAddAll.Size = new System.Drawing.Size(40, 23);
            mBtnAddAll.TabIndex = 8;
            mBtnAddAll.Text = ">>";
            mBtnAddAll.Click += new System.EventHandler(btnAddAll_Click);
            // 
            // mBtnRemoveAll
            // 
            mBtnRemoveAll.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            mBtnRemoveAll.Location = new System.Drawing.Point(224, 216);
            mBtnRemoveAll.Name = "btnRemoveAll";
            mBtnRemoveAll.Size = new System.Drawing.Size(40, 23);
            mBtnRemoveAll.TabIndex = 9;
            mBtnRemoveAll.Text = "<<";
            mBtnRemoveAll.Click += new System.EventHandler(btnRemoveAll_Click);
            // 
            // mBtnOk
            // 
            mBtnOk.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            mBtnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            mBtnOk.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            mBtnOk.Location = new System.Drawing.Point(296, 328);
            mBtnOk.Name = "btnOK";
            mBtnOk.TabIndex = 0;
            mBtnOk.Text = "&OK";
            mBtnOk.Click += new System.EventHandler(btnOk_Click);
            // 
            // mBtnCancel
            // 
            mBtnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            mBtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            mBtnCancel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            mBtnCancel.Location = new System.Drawing.Point(384, 328);
            mBtnCancel.Name = "btnCancel";
            mBtnCancel.TabIndex = 1;
            mBtnCancel.Text = "&Cancel";
            mBtnCancel.Click += new System.EventHandler(btnCancel_Click);
            // 
            // mLabel1
            // 
            mLabel1.AutoSize = true;
            mLabel1.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            mLabel1.Location = new System.Drawing.Point(24, 24);
            mLabel1.Name = "label1";
            mLabel1.Size = new System.Drawing.Size(118, 16);
            mLabel1.TabIndex = 2;
            mLabel1.Text = "&Available Components";
            mLabel1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // mLabel2
            // 
            mLabel2.AutoSize = true;
            mLabel2.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            mLabel2.Location = new System.Drawing.Point(280, 24);
            mLabel2.Name = "label2";
            mLabel2.Size = new System.Drawing.Size(118, 16);
            mLabel2.TabIndex = 4;
            mLabel2.Text = "&Excluded Components";
            mLabel2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // ResetStateExcludeListForm
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            CancelButton = mBtnCancel;
            ClientSize = new System.Drawing.Size(488, 368);
            Controls.Add(mLabel2);
            Controls.Add(mLabel1);
            Controls.Add(mBtnCancel);
            Controls.Add(mBtnOk);
            Controls.Add(mBtnRemoveAll);
            Controls.Add(mBtnAddAll);
            Controls.Add(mBtnRemove);
            Controls.Add(mBtnAdd);
            Controls.Add(mLbExcluded);
            Controls.Add(mLbComponents);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ResetStateExcludeListForm";
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "ResetState Component Exclude List";
            ResumeLayout(false);
        }

		#endregion Private Code Grabbed From WinForms Designer

		#region OK_Click
		/// <summary>
		/// mBtnOk has DialogResult.OK, so ShowDialog returns OK. The lists are rewritten in this
		/// Click handler, which runs before the dialog closes.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e)
		{
			ComponentCollection.Clear();
			
			foreach(object o in mLbComponents.Items)
				ComponentCollection.Add(o.ToString());

			ExcludedComponentCollection.Clear();

			foreach(object o in mLbExcluded.Items)
				ExcludedComponentCollection.Add(o.ToString());

			Close();
		}
		#endregion OK_Click

		#region Cancel_Click
		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}
		#endregion Cancel_Click

		#region Add_Click
		private void btnAdd_Click(object sender, EventArgs e)
		{
			// Only SelectedItem is moved, so with several items selected in the multi-select box
			// only the first one moves.
			if(mLbComponents.SelectedItem == null)
				return;

			mLbExcluded.Items.Add(mLbComponents.SelectedItem);
			mLbComponents.Items.Remove(mLbComponents.SelectedItem);
		}
		#endregion Add_Click

		#region AddAll_Click
		private void btnAddAll_Click(object sender, EventArgs e)
		{
			// The available items are copied into the excluded box before the available box is
			// cleared; the reverse order would move nothing.
			mLbExcluded.Items.AddRange(mLbComponents.Items);
            mLbComponents.Items.Clear();
		}
		#endregion AddAll_Click

		#region Remove_Click
		private void btnRemove_Click(object sender, EventArgs e)
		{
			if(mLbExcluded.SelectedItem == null)
				return;

			mLbComponents.Items.Add(mLbExcluded.SelectedItem);
			mLbExcluded.Items.Remove(mLbExcluded.SelectedItem);
		}
		#endregion Remove_Click

		#region RemoveAll_Click
		private void btnRemoveAll_Click(object sender, EventArgs e)
		{
			// As with Add All, the items are copied before the source box is cleared.
			mLbComponents.Items.AddRange(mLbExcluded.Items);
			mLbExcluded.Items.Clear();
		}
		#endregion RemoveAll_Click
	}
}
