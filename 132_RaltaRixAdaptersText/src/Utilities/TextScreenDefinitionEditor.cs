using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaltaRix.Adapters.Text.Utilities
{
    /// <summary>
    /// Picks the screen definition of a text adapter from a drop-down list of the definitions the
    /// adapter offers; the adapter gets a copy of the one picked.
    /// </summary>
    public class TextScreenDefinitionEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService editorService = provider == null ? null
                : provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            if (editorService == null || TextAdapter.ScreenDefinitions == null)
                return value;

            ListBox list = new ListBox();
            list.BorderStyle = BorderStyle.None;
            foreach (TextScreenDefinition definition in TextAdapter.ScreenDefinitions.Values)
            {
                list.Items.Add(definition);
                if (value != null && definition.ToString() == value.ToString())
                    list.SelectedItem = definition;
            }
            list.Click += (sender, e) => editorService.CloseDropDown();

            editorService.DropDownControl(list);

            TextScreenDefinition picked = list.SelectedItem as TextScreenDefinition;
            return picked == null ? value : picked.Clone();
        }
    }
}
