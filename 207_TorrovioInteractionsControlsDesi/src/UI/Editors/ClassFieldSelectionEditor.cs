using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using RaltaRix.Interactions.Controls;
using RaltaRix.Interactions.Robotics;
using RaltaRix.Server;

using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Interactions.Controls.Design.UI.Editors
{
    /// <summary>
    /// Picks the fields of a robot activity's or a case's class (its ClassName) among those the server the studio
    /// connects to gives for that class, in a drop-down check list; the component's dynamic members follow the fields picked.
    /// </summary>
    public class ClassFieldSelectionEditor : UITypeEditor
    {
        private const string NO_SERVER = "No server is configured to get the class fields from.";

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var selected = value as List<ClassField>;
            var activity = context?.Instance as RobotActivity;
            var caseComponent = context?.Instance as Case;
            string className = activity?.ClassName ?? caseComponent?.ClassName;
            if (provider == null || selected == null || string.IsNullOrEmpty(className))
            {
                return value;
            }

            string serverUrl = RaltaRixServerHelper.GetAuthenticationServerUrl();
            List<ClassField> fields = null;
            string error = NO_SERVER;
            if (string.IsNullOrEmpty(serverUrl) || !provider.GetService<IRoboticsApiService>(true).GetFields(serverUrl, className, out fields, out error))
            {
                provider.GetService<IMessageService>(true).ShowError(error);
                return value;
            }

            var list = new CheckedListBox { CheckOnClick = true };
            foreach (ClassField field in fields)
            {
                list.Items.Add(field, selected.Any(f => f.Id == field.Id));
            }
            provider.GetService<IWindowsFormsEditorService>(true).DropDownControl(list);

            context.OnComponentChanging();
            selected.Clear();
            selected.AddRange(list.CheckedItems.Cast<ClassField>());
            context.OnComponentChanged();

            activity?.RefreshDynamicMembers();
            caseComponent?.RefreshDynamicMembers();
            return value;
        }
    }
}
