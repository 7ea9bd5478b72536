namespace RaltaRix.Adapters.Design.Editors
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing.Design;

    using Torrovio.Interop;


    /// <summary>
    /// An editor for <see cref="IControl"/>.<see cref="IControl.Children"/>.
    /// </summary>
    public class ControlChildrenEditor : UITypeEditor
    {
        #region UITypeEditor Members

        /// <summary>
        /// Edit the value
        /// </summary>
        /// <param name="context">The context of the current edit</param>
        /// <param Name="provider">The provider</param>
        /// <param Name="value"></param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The value must be an ArrayList. A null value fails at Clone.
            ArrayList givenList = (ArrayList)value;

            // The form edits a shallow copy, so Cancel leaves the original list as it was. The
            // controls themselves are shared, not copied.
            ArrayList displayList = (ArrayList)givenList.Clone();
            ControlChildrenEditorForm form = new ControlChildrenEditorForm(context, provider, displayList);
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // On OK the property receives a different list instance from the one passed in.
                return displayList;
            }

            return givenList;
        }

        /// <summary>
        /// Get the edit style
        /// </summary>
        /// <param name="context">The context</param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        #endregion
    }
}
