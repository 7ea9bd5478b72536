/*
 * Shows a small fixed dialog that asks for one line of text under a caller-set prompt, optionally
 * masked. The OK button is enabled only while the trimmed text is non-empty, rechecked on load and
 * after each key release. When the dialog closes, the result becomes Cancel if the trimmed text
 * still equals what it was at load, so callers get OK only for a changed entry.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using RaltaRix.Interop;

namespace RaltaRix.Dialogs
{
	/// <summary>
	/// Summary description for InputBox.
	/// </summary>
	public class InputBox : System.Windows.Forms.Form
	{

		#region [VAR] Instance Variables

		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblMessage;
		private System.Windows.Forms.TextBox tbxInput;

		/// <summary>
		/// Trimmed value of Input captured on Load, set before the dialog is shown; compared again
		/// while closing.
		/// </summary>
		private string mSavedInput = string.Empty;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		#endregion

		#region [CTR] InputBox Constructor

		public InputBox()
		{
			InitializeComponent();
		}

		#endregion

		#region Destructors

		protected override void Dispose( bool disposing )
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

		#endregion

		#region Windows Form Designer Managed Code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblMessage = new System.Windows.Forms.Label();
			this.tbxInput = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnOK.Location = new System.Drawing.Point(170, 80);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "&OK";
			this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.btnCancel.Location = new System.Drawing.Point(258, 80);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 3;
			this.btnCancel.Text = "&Cancel";
			this.lblMessage.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lblMessage.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblMessage.Location = new System.Drawing.Point(16, 16);
			this.lblMessage.Name = "lblMessage";
			this.lblMessage.Size = new System.Drawing.Size(314, 23);
			this.lblMessage.TabIndex = 0;
			this.tbxInput.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tbxInput.Location = new System.Drawing.Point(16, 40);
			this.tbxInput.MaxLength = 200;
			this.tbxInput.Name = "tbxInput";
			this.tbxInput.Size = new System.Drawing.Size(314, 20);
			this.tbxInput.TabIndex = 1;
			this.tbxInput.WordWrap = false;
			this.tbxInput.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tbxInput_KeyUp);
			this.AcceptButton = this.btnOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(346, 120);
			this.Controls.Add(this.tbxInput);
			this.Controls.Add(this.lblMessage);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InputBox";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Input Box";
			this.Closing += new System.ComponentModel.CancelEventHandler(InputBox_Closing);
			this.Load += new System.EventHandler(InputBox_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Public Properties

		public string Message
		{
			get { return this.lblMessage.Text; }
			set { this.lblMessage.Text = value; }
		}

		public string Input
		{
			// Trims on read, so whitespace-only text counts as empty and leaves OK disabled; the
			// setter stores text untrimmed.
			get { return this.tbxInput.Text.Trim(); }
			set { this.tbxInput.Text = value; }
		}

		public bool PasswordChar
		{
			get { return this.tbxInput.UseSystemPasswordChar; }
			set { this.tbxInput.UseSystemPasswordChar = value; }
		}

		#endregion

		#region Event Handlers

		private void InputBox_Load(object sender, System.EventArgs e)
		{
			// Keep a copy of the input so it can be compared and determined if it has changed.
			mSavedInput = this.Input;
			// Run once here so a preset Input enables OK before any key is pressed.
			UpdateUIState();
		}

		/// <summary>
		/// Runs for every way of closing, not just Cancel: with preset "abc", pressing OK unedited
		/// or after typing "abc " (trims to "abc") still yields Cancel.
		/// </summary>
		private void InputBox_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// If the input has not changed then make default result 'Cancel'.
			if (this.Input == mSavedInput)
				this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}

		private void tbxInput_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			UpdateUIState();
		}

		#endregion

		#region Private Methods

		private void UpdateUIState()
		{
			this.btnOK.Enabled = this.Input.Length > 0;
		}

		#endregion

	}
}
