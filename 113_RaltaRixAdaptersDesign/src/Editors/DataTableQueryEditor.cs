namespace RaltaRix.Adapters.Design.Editors
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;

    using RaltaRix.Design;
	using RaltaRix.Automation.Design;

    /// <summary>
    /// An editor to edit the query of a data table.
    /// </summary>
    internal class DataTableQueryEditor : UITypeEditor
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
            // The value must be a string or null.
            string query=(string)(value);

            IComponentIndexService cis = provider.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
            // A context of another type throws here. Only a null context reaches the null check
            // below.
            ConnectableTypeDescriptorContext connectableContext = (ConnectableTypeDescriptorContext)context;

            // Without the index service or a context, no dialog opens and the query is returned
            // unchanged.
            if (cis != null && connectableContext != null)
            {
                // The key provider is found by using the context's property name as a component
                // identity.
                object keyProvider = cis.GetInstance(new RaltaRix.Design.ComponentIdentity(connectableContext.PropertyName));

                DataTableQueryEditorForm form = new DataTableQueryEditorForm(keyProvider, query);
                if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The form only closes with OK after the query validates.
                    query = form.QueryText;
                }
            }

            return query;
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
