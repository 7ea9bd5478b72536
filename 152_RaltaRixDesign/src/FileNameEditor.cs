/*
 * Modal property-grid editor that picks a file name with an open-file dialog for a string or
 * ExpandableFilePath property. EditValue takes the dialog's caption, filter and must-exist flag
 * from a FileNameDialogAttribute on the edited property. It seeds the dialog with the property's
 * current file name. It returns either the chosen name or, for ExpandableFilePath values, a new
 * instance that keeps the old folder.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;

using RaltaRix.ComponentModel;

namespace RaltaRix.Design
{
    /// <summary>
    /// Base class for file name editors.
    /// </summary>
    public class FileNameEditor : UITypeEditor
    {
        #region UITypeEditor
        /// <summary>
        /// See <see cref="UITypeEditor.EditValue(ITypeDescriptorContext, IServiceProvider, object)"/>.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without the attribute the editor throws, and the message names the instance type and
            // the property.
            FileNameDialogAttribute attribute = context.PropertyDescriptor.Attributes[typeof(FileNameDialogAttribute)] as FileNameDialogAttribute;
            if (attribute == null)
            {
                throw new Exception(string.Format("{0}.{1} must be decorated with {2} attribute.", context.Instance.GetType(), context.PropertyDescriptor.Name, typeof(FileNameDialogAttribute)));
            }
            string caption = attribute.Caption;
            string filter = attribute.Filter;
            string fileName = null;

            // The current value is read again from the instance by property name; any property
            // type other than string or ExpandableFilePath leaves fileName null.
            PropertyDescriptor pd = TypeDescriptor.GetProperties(context.Instance)[context.PropertyDescriptor.Name];
            if (pd != null)
            {
                if (pd.PropertyType == typeof(string))
                {
                    fileName = pd.GetValue(context.Instance) as string;
                }
                else if (pd.PropertyType == typeof(ExpandableFilePath))
                {
                    fileName = ((ExpandableFilePath)pd.GetValue(context.Instance)).FilePath;
                }
            }
           
            // Null becomes empty, so the dialog opens with no preselected name.
            if (fileName == null) fileName = string.Empty;

            using (OpenFileDialog ofd = new())
            {
                if (!string.IsNullOrEmpty(caption)) ofd.Title = caption;
                ofd.Filter = filter;
                ofd.FileName = fileName;
                ofd.Multiselect = false;
                ofd.CheckFileExists = attribute.FileMustExist;
                // On cancel, the incoming value is returned and the dialog's file name is not read.
                if (ofd.ShowDialog() != DialogResult.OK) return value;
                fileName = ofd.FileName;
            }
             
            // The result follows the type of the incoming value, not the property type. An
            // ExpandableFilePath value yields a new one holding the picked path and the original
            // Folder; anything else yields the plain string.
            if (value is ExpandableFilePath)
            {
                return new ExpandableFilePath(fileName, ((ExpandableFilePath)value).Folder);
            }
            
            return fileName;
        }

        /// <summary>
        /// See <see cref="UITypeEditor.GetEditStyle(ITypeDescriptorContext)"/>.
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        #endregion
    }
}
