/*
 * Edits a call script string in a modal CallScriptEditorForm. The form opens with the current
 * value, and the edited script is returned only when the dialog closes with OK; otherwise the
 * original value comes back unchanged.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Automation;

namespace RaltaRix.Controls.CallScripting
{
	public class CallScriptEditor : UITypeEditor
	{
		#region methods
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// A value that is not a string reaches the form as null.
			string script = value as string;

			using (CallScriptEditorForm editor = new CallScriptEditorForm(script))
			{
				editor.ShowDialog();
				if (editor.DialogResult == DialogResult.OK)
				{
					script = editor.Script;
				}
			}
			return script;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
		#endregion
	}
}
