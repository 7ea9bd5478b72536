/*
 * Shows a modal dialog listing reflected members and returns the one the user picks, or null.
 * PickMember fills the sorted list with MemberRecord wrappers, preselects the first entry, shows
 * the dialog and reads back the selection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.Linq;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Dialog that lets the user pick a replacement member from a list.
	/// </summary>
	public class ReplaceMemberDialog : Form
	{
		internal ListBox lbMembers;
		private Button btnReplace;
		private Button btnIgnore;
		internal Label lblDesciption;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ReplaceMemberDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.lblDesciption = new System.Windows.Forms.Label();
			this.lbMembers = new System.Windows.Forms.ListBox();
			this.btnReplace = new System.Windows.Forms.Button();
			this.btnIgnore = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblDesciption
			// 
			this.lblDesciption.Location = new System.Drawing.Point(8, 8);
			this.lblDesciption.Name = "lblDesciption";
			this.lblDesciption.Size = new System.Drawing.Size(240, 40);
			this.lblDesciption.TabIndex = 0;
			this.lblDesciption.Text = "Pick Member From List:";
			// 
			// lbMembers
			// 
			this.lbMembers.Location = new System.Drawing.Point(8, 56);
			this.lbMembers.Name = "lbMembers";
			this.lbMembers.Size = new System.Drawing.Size(232, 186);
			this.lbMembers.Sorted = true;
			this.lbMembers.TabIndex = 1;
			// 
			// btnReplace
			// 
			this.btnReplace.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnReplace.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnReplace.Location = new System.Drawing.Point(88, 256);
			this.btnReplace.Name = "btnReplace";
			this.btnReplace.TabIndex = 2;
			this.btnReplace.Text = "&Replace";
			// 
			// btnIgnore
			// 
			this.btnIgnore.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnIgnore.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnIgnore.Location = new System.Drawing.Point(168, 256);
			this.btnIgnore.Name = "btnIgnore";
			this.btnIgnore.TabIndex = 3;
			this.btnIgnore.Text = "&Ignore";
			// 
			// ReplaceMemberDialog
			// 
			this.AcceptButton = this.btnReplace;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnIgnore;
			this.ClientSize = new System.Drawing.Size(250, 288);
			this.Controls.Add(this.btnIgnore);
			this.Controls.Add(this.btnReplace);
			this.Controls.Add(this.lbMembers);
			this.Controls.Add(this.lblDesciption);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ReplaceMemberDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Replace Member";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Wraps a MemberInfo so the list box displays only its Name through ToString, while the
		/// selected item still carries the member itself.
		/// </summary>
		struct MemberRecord
		{
			public MemberInfo Member;

			public MemberRecord(MemberInfo member)
			{
				Member = member;
			}

			public override string ToString()
			{
				return Member.Name;
			}
		}

		internal static MemberInfo PickMember(MemberInfo[] members, string description)
		{
			if (members == null)
				throw new ArgumentNullException("members");

			// An empty array returns null without showing the dialog.
			if (members.Length == 0)
				return null;

			ReplaceMemberDialog dlg = new ReplaceMemberDialog();
			dlg.lblDesciption.Text = description;

			foreach (MemberInfo m in members)
			{
				dlg.lbMembers.Items.Add(new MemberRecord(m));
			}

			// Preselecting ensures SelectedItem is non-null on Replace. Because the list is
			// sorted, this is the alphabetically first name, not members[0].
			dlg.lbMembers.SelectedIndex = 0;

			MemberInfo member = null;
			// Ignore, Escape and closing the window all give Cancel, so null is returned.
			if (dlg.ShowDialog() != DialogResult.Cancel)
			{
				member = ((MemberRecord)dlg.lbMembers.SelectedItem).Member;
			}

			return member;
		}
	}
}
