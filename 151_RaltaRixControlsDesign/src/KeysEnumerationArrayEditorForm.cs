using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RaltaRix.Controls.Design
{
	/// <summary>
	/// Edits an array of keys, one key name a line.
	/// </summary>
	public class KeysEnumerationArrayEditorForm : Form
	{
		private readonly TextBox mKeysText = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };

		public KeysEnumerationArrayEditorForm(Keys[] keys)
		{
			Text = "Keys";
			KeysArray = keys ?? new Keys[0];
			mKeysText.Lines = Array.ConvertAll(KeysArray, k => k.ToString());

			Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
			ok.Click += OnOkClick;
			Button cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
			Controls.Add(mKeysText);
			Controls.Add(ok);
			Controls.Add(cancel);
			CancelButton = cancel;
		}

		/// <summary>
		/// The keys, once the user accepted them.
		/// </summary>
		public Keys[] KeysArray { get; private set; }

		private void OnOkClick(object sender, EventArgs e)
		{
			List<Keys> keys = new List<Keys>();
			foreach (string line in mKeysText.Lines)
			{
				if (line.Trim().Length == 0)
					continue;
				Keys key;
				if (!Enum.TryParse(line.Trim(), true, out key))
				{
					MessageBox.Show(this, "'" + line.Trim() + "' is not a key.");
					return;
				}
				keys.Add(key);
			}
			KeysArray = keys.ToArray();
			DialogResult = DialogResult.OK;
		}
	}
}
