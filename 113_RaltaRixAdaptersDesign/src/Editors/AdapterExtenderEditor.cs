/*
 * Lets a designer pick an extender type for an Adapter in a modal dialog and stores that type's
 * full name as the property value. EditValue resolves the current name to a Type through the
 * site's ITypeResolutionService. It hands that Type, the adapter's dynamic members and
 * IAdapterExtender to ExtenderEditorForm. When the dialog returns OK with a type, it references
 * the type's assembly, writes the name back to the adapter, rebuilds the dynamic members and
 * raises a component-changed notification.
 */
namespace RaltaRix.Adapters.Design.Editors
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing.Design;

    using Torrovio.RaltaRix;

    using RaltaRix.Extensions;
    using RaltaRix.Utils.Extensions;

    /// <summary>
    /// An editor to choose an <see cref="IAdapterExtender"/> class.
    /// </summary>
    public class AdapterExtenderEditor : UITypeEditor
    {
        #region UITypeEditor Members

        /// <summary>
        /// Edit the value
        /// </summary>
        /// <param name="context">The context</param>
        /// <param Name="provider">The provider</param>
        /// <param Name="value"></param>
        /// <returns></returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            string typeName = value as string;
            // context.Instance is cast directly, so this editor only works on a property of an
            // Adapter; any other instance throws InvalidCastException.
            Adapter adapter = (Adapter)context.Instance;

            IAdapterComponentCreator creator = adapter.Site.GetService<IAdapterComponentCreator>(true);

            ITypeResolutionService r = adapter.Site.GetService<ITypeResolutionService>(true);

            Type t = null;
            // A null or empty name leaves t null, so the dialog opens with nothing preselected.
            // Passing false to GetType makes an unresolvable name yield null rather than an
            // exception.
            if (typeName != null &&
                typeName.Length > 0)
            {
                t = r.GetType(typeName, false);
            }

            ExtenderEditorForm a = new ExtenderEditorForm(adapter.DynamicMembers, t, typeof(IAdapterExtender));
            if (a.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                t = a.ExtenderType;
                if (t != null)
                {
                    // The chosen type's assembly is registered with the creator service before the
                    // new name is written to the adapter.
                    creator.ReferenceAssembly(t.Assembly.GetName());
                    typeName = t.FullName;
                    adapter.Extender = typeName;

                    // Dynamic members are rebuilt from the new type only after Extender has been
                    // set.
                    adapter.ExtenderHelper.InitializeDynamicMembers(t);

                    // Raises ComponentChanged for the edited instance, so the designer records the
                    // change.
                    context.OnComponentChanged();
                }
            }

            // On Cancel, or OK with no type, the incoming name is returned unchanged (null when
            // value was not a string).
            return typeName;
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
