/*
 * Designer for ToolStrip and StatusStrip controls that adds an "Edit items..." verb. The verb
 * looks up the component's Items property and opens it in the custom collection editor, inside a
 * descriptor context built from the component's site. It then writes the edited collection back
 * through the property descriptor.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using JetBrains.Annotations;
using RaltaRix.Design;
using Torrovio.Design.UI.Editors;
#nullable enable

namespace Torrovio.Design.Designers
{    public class CustomStripDesigner : ControlDesigner
    {
        public override void Initialize(IComponent component)
        {
            // Any other component type is rejected before base initialization; StatusStrip derives
            // from ToolStrip, so the first test already admits it.
            if (!(component is ToolStrip) && !(component is StatusStrip)) throw new ArgumentException(nameof(component));

            base.Initialize(component);
            Verbs.Add(new DesignerVerb("Edit items...", OnEditItems!));
        }

        [ExcludeFromCodeCoverage]
        private void OnEditItems(object sender, EventArgs e)
        {
            var itemsProperty = TypeDescriptor.GetProperties(Component!)[nameof(ToolStrip.Items)];
            // If the component has no Items property, the verb does nothing.
            if (itemsProperty == null) return;

            var editor         = new Torrovio.Design.UI.Editors.CustomCollectionEditor(itemsProperty.PropertyType);
            var context        = new BasicTypeDescriptorContext(Component!, itemsProperty.Name, Component!.Site!);
            var changedItems   = editor.EditValue(context, Component.Site!, itemsProperty.GetValue(Component));
            itemsProperty.SetValue(Component, changedItems);
        }
    }
}
