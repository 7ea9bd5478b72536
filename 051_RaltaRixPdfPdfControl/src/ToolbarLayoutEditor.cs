using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaltaRix.Pdf.PdfControl;

/// <summary>
/// Edits the PDF viewer's toolbar section order ("File|Page|Zoom|Rotate|Search|Dev"): a dialog lists the sections
/// in their order and moves the selected one up or down; OK gives the new order, joined by '|'.
/// </summary>
public class ToolbarLayoutEditor : UITypeEditor
{
    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) => UITypeEditorEditStyle.Modal;

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
        var sections = (value as string ?? string.Empty).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
        using (var form = new Form { Text = "Toolbar Layout", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false, StartPosition = FormStartPosition.CenterParent, ClientSize = new System.Drawing.Size(260, 200) })
        {
            var list = new ListBox { Left = 8, Top = 8, Width = 160, Height = 184 };
            list.Items.AddRange(sections.Cast<object>().ToArray());
            var up = new Button { Text = "Up", Left = 176, Top = 8, Width = 76 };
            var down = new Button { Text = "Down", Left = 176, Top = 40, Width = 76 };
            var ok = new Button { Text = "OK", Left = 176, Top = 136, Width = 76, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Left = 176, Top = 168, Width = 76, DialogResult = DialogResult.Cancel };
            void Move(int step)
            {
                int index = list.SelectedIndex, target = index + step;
                if (index < 0 || target < 0 || target >= list.Items.Count)
                    return;
                var item = list.Items[index];
                list.Items.RemoveAt(index);
                list.Items.Insert(target, item);
                list.SelectedIndex = target;
            }
            up.Click += (s, e) => Move(-1);
            down.Click += (s, e) => Move(1);
            form.Controls.AddRange(new Control[] { list, up, down, ok, cancel });
            form.AcceptButton = ok;
            form.CancelButton = cancel;

            var service = provider?.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            var result = service != null ? service.ShowDialog(form) : form.ShowDialog();
            return result == DialogResult.OK ? string.Join("|", list.Items.Cast<object>()) : value;
        }
    }
}
