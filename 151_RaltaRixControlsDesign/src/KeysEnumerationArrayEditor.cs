/*
 * Modal editor for a Keys array. EditValue needs the Windows Forms editor service and throws
 * without it. It opens KeysEnumerationArrayEditorForm seeded with the current array, which is null
 * when the value is not a Keys array. The form's KeysArray is returned only when the dialog ends
 * with OK; any other result keeps the original value.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaltaRix.Controls.Design
{
	/// <summary>
	/// Edits an array of keys in a modal dialog.
	/// </summary>
	public class KeysEnumerationArrayEditor : UITypeEditor
	{
		/// <summary>
		/// EditValue override method.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="provider"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider provider, object value)
		{
			// assume no changes.
			object retValue=value;

			// get the IWindowsFormsEditorService instance
			// this instance is responsible for showing the WindowsFormEditor
			IWindowsFormsEditorService edSvc=provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
			
			// if we can't get that service
			// there is nothing that we can do, so throw
			if (edSvc == null)
				throw new Exception("Could not located editor service.");
			// create a new instance of our form

			KeysEnumerationArrayEditorForm myForm = new KeysEnumerationArrayEditorForm(value as System.Windows.Forms.Keys[]);
			// open the form
			if(edSvc.ShowDialog(myForm) == DialogResult.OK)
			{
				// if the user accepted the new value
				// we should return this new value and not
				// the one passed through the provider parameter
				retValue=myForm.KeysArray;
			}
			// return the apropiate value
			return retValue;
		}

		/// <summary>
		/// Method for overriding the base UITypeEditor.GetEditStyle()
		/// </summary>
		/// <param name="context"></param>
		/// <returns></returns>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Modal makes the property grid show an ellipsis button, which calls EditValue to open
			// the dialog.
			return UITypeEditorEditStyle.Modal;
		}
	}
}
