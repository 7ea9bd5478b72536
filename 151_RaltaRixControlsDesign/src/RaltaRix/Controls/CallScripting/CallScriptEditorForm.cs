using System.Windows.Forms;

namespace RaltaRix.Controls.CallScripting
{
	/// <summary>
	/// Edits the text of a call script.
	/// </summary>
	public class CallScriptEditorForm : Form
	{
		private readonly TextBox mScriptText = new TextBox { Multiline = true, AcceptsReturn = true, AcceptsTab = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };

		public CallScriptEditorForm(string script)
		{
			Text = "Script";
			mScriptText.Text = script ?? string.Empty;

			Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
			Controls.Add(mScriptText);
			Controls.Add(ok);
			Controls.Add(cancel);
			CancelButton = cancel;
		}

		/// <summary>
		/// The edited script.
		/// </summary>
		public string Script
		{
			get { return mScriptText.Text; }
		}
	}
}
