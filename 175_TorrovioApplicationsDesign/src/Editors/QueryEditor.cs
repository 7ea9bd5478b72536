using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using Torrovio.Core.UI;
using Torrovio.Studio.Shared.Extensions;
using System.ComponentModel;

namespace Torrovio.Applications.Design.Editors
{
    /// <summary>
    /// Property editor for Query Property
    /// </summary>
    [ExcludeFromCodeCoverage]
    [ReadOnlyEditor]
    public class QueryEditor : UITypeEditor
    {
        /// <summary>
        ///  Implements a designer for editing a target's Query
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Implements a designer for editing a target's Query
        /// </summary>
        /// <param name="context"></param>
        /// <param name="provider"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Unlike the pagination editor, a null context or provider throws instead of returning
            // the value.
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (provider is null)
            {
                throw new ArgumentNullException(nameof(provider));
            }
            // An instance that is not a MatchControl becomes null and is passed on to the query
            // editor as such.
            MatchControl control = context.Instance as MatchControl;
            var queryEditorService = provider.GetService<IQueryEditorWindowService>(true);
            // Whatever ShowQueryEditor returns becomes the property value. No cancel check is made
            // in this method.
            return queryEditorService.ShowQueryEditor(control);
        }

    }
}
