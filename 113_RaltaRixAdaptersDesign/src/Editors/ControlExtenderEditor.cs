/*
 * Lets a designer pick an extender type for a ControlBase in a modal dialog and stores that type's
 * full name as the property value. EditValue looks up the creator and type-resolution services on
 * the control's site and resolves any current name to a Type. It opens ExtenderEditorForm with the
 * control's dynamic members and IControlExtender as the required base type. On OK with a type, it
 * references the assembly, stores the name, rebuilds the dynamic members and raises a
 * component-changed notification.
 */
namespace RaltaRix.Adapters.Design.Editors
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Drawing.Design;
    using System.Windows.Forms;

    using Torrovio.RaltaRix;

    using RaltaRix.Extensions;
    using RaltaRix.Utils.Extensions;

    /// <summary>
    /// An editor to choose an <see cref="IControlExtender"/> class.
    /// </summary>
    public class ControlExtenderEditor : UITypeEditor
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
            // The direct cast requires the edited instance to be a ControlBase; anything else
            // throws InvalidCastException.
            ControlBase control = (ControlBase)context.Instance;

            IAdapterComponentCreator creator = control.Site.GetService<IAdapterComponentCreator>(true);

            ITypeResolutionService r = control.Site.GetService<ITypeResolutionService>(true);

            Type t = null;
            // With a null or empty name there is nothing to preselect. With false as the throw
            // flag, an unknown name gives null instead of an exception.
            if (typeName != null &&
                typeName.Length > 0)
            {
                t = r.GetType(typeName, false);
            }

            ExtenderEditorForm a = new ExtenderEditorForm(control.DynamicMembers, t, typeof(IControlExtender));
            if (a.ShowDialog() == DialogResult.OK)
            {
                t = a.ExtenderType;
                if (t != null)
                {
                    // The assembly is referenced through the creator service before the control's
                    // Extender is updated.
                    creator.ReferenceAssembly(t.Assembly.GetName());
                    typeName = t.FullName;
                    control.Extender = typeName;

                    // Dynamic members are regenerated from the chosen type after the new name is
                    // in place.
                    control.ExtenderHelper.InitializeDynamicMembers(t);

                    // Signals ComponentChanged for the edited instance, so the designer sees the
                    // modification.
                    context.OnComponentChanged();
                }
            }

            // Cancel, or OK without a type, returns the original name, which is null when value
            // was not a string.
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
