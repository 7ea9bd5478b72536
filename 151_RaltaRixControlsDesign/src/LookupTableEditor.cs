using System;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;

using RaltaRix.Design;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Controls.Design
{
	public class LookupTableEditor : CustomCollectionEditor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="LookupTableEditor"/> class 
		/// for editing a <see cref="LookupFieldCollection"/> collection.
		/// </summary>
		/// <param name="type">The type of collection to edit. Must be of type LookupFieldCollection.</param>
        public LookupTableEditor(Type type) : base(type)
		{
			//allow the editing of the items:
			base.AllowItemsEdit = true;
			if(type != typeof(LookupFieldCollection))
				throw new ArgumentException("Can only edit objects of type: LookupFieldCollection.");
		}

        /// <summary>
        /// Edits the value of the specified object using the editor style 
        /// indicated by the <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle"/> method.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> 
        /// that can be used to gain additional context information.</param>
        /// <param name="provider">An <see cref="T:System.IServiceProvider"/> 
        /// that this editor can use to obtain services.</param>
        /// <param name="value">The object to edit.</param>
        /// <returns>
        /// The new value of the object. If the value of the object has not changed, this should return the same object it was passed.
        /// </returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, 
                             object value)
		{
			if(value.GetType() != typeof(LookupFieldCollection))
				throw new ArgumentException("Can only edit objects of type: LookupFieldCollection.");

            LookupTable table = context.Instance as LookupTable;
            if (table == null)
                throw new ArgumentException("Instance must be LookupTable.");

            mCancelled = false;
            UndoMonitor.BeginIgnoreChanges();
            string schema = table.TableSchema;
            String newSchema;
            try
            {
                object clone = (value as LookupFieldCollection).Clone();
                base.EditValue(context, provider, clone);
                if (!mCancelled)
                    (value as LookupFieldCollection).ReplaceItems(clone);
            }
            finally 
            {
                UndoMonitor.EndIgnoreChanges();
            }

			//fire the Onchanged event for this object:
			((LookupFieldCollection) value).OnChanged();
            newSchema = table.TableSchema;

            //and notify component change (if the schema doesnt raise it...)
            UndoMonitor.BeginIgnoreChanges();
            try
            {
                PropertyDescriptor pd = TypeDescriptor.GetProperties(table)["TableSchema"];
                IComponentChangeService s = provider.GetService<IComponentChangeService>(true);
                s.OnComponentChanged(table, pd, schema, newSchema);
            }
            finally
            {
                UndoMonitor.EndIgnoreChanges();
            }

            return value;
		}

        protected override void CancelChanges()
        {
            mCancelled = true;
            base.CancelChanges();
        }

        private bool mCancelled;
	}

    /// <summary>
    /// A <see cref="UITypeEditor"/> that hosts a multiline text box in a drop-down.
    /// </summary>
    public class MultilineTextEditor : UITypeEditor
    {
        /// <summary>
        /// Edits the value of the specified object using the editor style 
        /// indicated by the <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle"/> method.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> 
        /// that can be used to gain additional context information.</param>
        /// <param name="provider">An <see cref="T:System.IServiceProvider"/> 
        /// that this editor can use to obtain services.</param>
        /// <param name="value">The object to edit.</param>
        /// <returns>
        /// The new value of the object. If the value of the object has not changed, this should return the same object it was passed.
        /// </returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider,
                             object value)
        {
            IWindowsFormsEditorService edSvc = provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService))
                                  as IWindowsFormsEditorService;
            if (edSvc == null)
                throw new Exception("Could not located editor service.");

            TextBox tb = new TextBox();
            tb.Multiline = true;
            tb.Dock = DockStyle.Fill;
            tb.AcceptsReturn = true;
            tb.AcceptsTab = true;
            tb.ScrollBars = ScrollBars.Both;
            tb.Text = value as string;

            // Show the textbox
            edSvc.DropDownControl(tb);
            return tb.Text;
        }

        /// <summary>
        /// Gets the editor style used by the <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.ComponentModel.ITypeDescriptorContext,System.IServiceProvider,System.Object)"/> method.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext"/> 
        /// that can be used to gain additional context information.</param>
        /// <returns>
        /// A <see cref="T:System.Drawing.Design.UITypeEditorEditStyle"/> value that indicates the style of editor used by 
        /// <see cref="M:System.Drawing.Design.UITypeEditor.EditValue(System.ComponentModel.ITypeDescriptorContext,System.IServiceProvider,System.Object)"/>. If the <see cref="T:System.Drawing.Design.UITypeEditor"/> does not support this method, then <see cref="M:System.Drawing.Design.UITypeEditor.GetEditStyle"/> 
        /// will return <see cref="F:System.Drawing.Design.UITypeEditorEditStyle.None"/>.
        /// </returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
    }
}
