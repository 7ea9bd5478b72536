/*
 * Shows source text in a read-only, fixed-width rich text box that fills a resizable tool window.
 * A Format menu's Word Wrap item turns line wrapping on and off.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System;

namespace RaltaRix.Adapters.Web.Design.Forms
{
	public class ViewSourceForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.RichTextBox txtSource;
		private System.Windows.Forms.MenuStrip mainMenu;
		private System.Windows.Forms.ToolStripMenuItem mniFormat;
		private System.Windows.Forms.ToolStripMenuItem mniWordWrap;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private Container components;

		public ViewSourceForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() runs InitializeComponent first, so txtSource exists before its Text
		/// is set.
		/// </summary>
		public ViewSourceForm(string source) : this()
		{
			txtSource.Text = source;
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Child components are released only on an explicit Dispose, not from the finalizer
			// path.
			if (disposing)
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.txtSource = new System.Windows.Forms.RichTextBox();
			this.mainMenu = new System.Windows.Forms.MenuStrip();
			this.mniFormat = new System.Windows.Forms.ToolStripMenuItem();
			this.mniWordWrap = new System.Windows.Forms.ToolStripMenuItem();
			SuspendLayout();
			// 
			// txtSource
			// 
			this.txtSource.DetectUrls = false;
			this.txtSource.Dock = System.Windows.Forms.DockStyle.Fill;
			this.txtSource.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, (System.Byte)(0));
			this.txtSource.Location = new System.Drawing.Point(0, 0);
			this.txtSource.Name = "txtSource";
			this.txtSource.ReadOnly = true;
			this.txtSource.Size = new System.Drawing.Size(592, 518);
			this.txtSource.TabIndex = 0;
			this.txtSource.Text = "";
			this.txtSource.WordWrap = false;
			// 
			// mainMenu
			// 
			this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripMenuItem[] {
																		  this.mniFormat});
			// 
			// mniFormat
			// 
			this.mniFormat.DropDownItems.AddRange(new System.Windows.Forms.ToolStripMenuItem[] {
																									this.mniWordWrap});
			this.mniFormat.Text = "Format";
			// 
			// mniWordWrap
			// 
			this.mniWordWrap.Text = "Word Wrap";
			this.mniWordWrap.Click += new System.EventHandler(this.mniWordWrap_Click);
			// 
			// ViewSourceForm
			// 
			AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			ClientSize = new System.Drawing.Size(592, 518);
			this.Controls.Add(this.txtSource);
			this.Controls.Add(this.mainMenu);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MainMenuStrip = this.mainMenu;
			this.Name = "ViewSourceForm";
			this.Text = " View Source";
			ResumeLayout(false);
		}
		#endregion

		private void mniWordWrap_Click(object sender, System.EventArgs e)
		{
			this.txtSource.WordWrap = !this.txtSource.WordWrap;
			// The check mark copies the box's actual state, so it stays in step with wrapping,
			// which starts off.
			this.mniWordWrap.Checked = this.txtSource.WordWrap;
		}
	}
}
