/*
 * Lets the property grid pick a component for a property of an object that implements
 * ICustomControlSelector. EditValue returns the value unchanged when no provider or editor service
 * is available. Otherwise it finds the design component that owns the selector's Owner and asks
 * the selector which interface the edited property needs. It then fills an
 * ImplementsInterfaceSelectionControl with the matching components and shows it as a drop-down.
 * The result is always the control's SelectedComponent, a ReferenceIdentity.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace RaltaRix.Controls.Design
{
    /// <summary>
    /// Provides the associated property with a dropdown list of qualified components.
    /// </summary>
    public class CustomControlSelectionEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // DropDown makes the grid show an arrow button, and EditValue then hosts the tree
            // inline under the property row.
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null)
                return value;

            // get the drop down edit window service.
            IWindowsFormsEditorService winForms = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (winForms == null)
                return value;

            // get the component index service.
            RaltaRix.Design.IComponentIndexService componentIndexService = provider.GetService(typeof(RaltaRix.Design.IComponentIndexService)) as RaltaRix.Design.IComponentIndexService;
            // The index service is only checked for presence here; the tree control gets its
            // components through the provider instead.
            if (componentIndexService == null)
                throw new RaltaRix.ServiceNotAvailableException(typeof(RaltaRix.Design.IExtendedComponentIndexService));

            // The edited object must be the selector, because it maps each property name to an
            // interface type and supplies the Owner that anchors the hierarchy.
            RaltaRix.Design.ICustomControlSelector customControlSelector = context.Instance as RaltaRix.Design.ICustomControlSelector;
            if (customControlSelector == null)
                throw new ApplicationException("context.Instance is not of type ICustomControlSelector");

            if (customControlSelector.Owner == null)
                throw new ApplicationException("CustomControlSelector.Owner is null");

            // The tree lists the children of this design component, plus those of its global
            // container when that is a different component.
            RaltaRix.Design.IDesignComponent designComponentOwner = RaltaRix.Utils.HierarchyHelper.GetDesignComponentForInstance(customControlSelector.Owner);

            // The null filter means every component that passes the interface and automator rules
            // is listed; the provider lets the control find its selection bridge and its screen
            // bounds.
            ImplementsInterfaceSelectionControl inhControl = new ImplementsInterfaceSelectionControl
                (
                    customControlSelector.GetInterfaceType(context.PropertyDescriptor.Name),
                    null,
                    winForms,
                    designComponentOwner,
                    provider,
                    value
                );
            // A fixed 300 by 300 size is set after construction.
            inhControl.Width = 300;
            inhControl.Height = 300;
            // DropDownControl blocks until the control calls CloseDropDown (a click on a leaf or
            // "(none)", or Enter) or the user dismisses the drop-down.
            winForms.DropDownControl(inhControl);
            // If nothing was picked, this is still the incoming value when it was a
            // ReferenceIdentity, or Empty otherwise, because the control starts from the current
            // value.
            return inhControl.SelectedComponent;
        }
    }
}
