using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torrovio.Applications.Design.Editors
{
    /// <summary>
    /// The dialog of <see cref="KeyValueDesigner"/>: shows the pairs of a JSON object as rows of keys and values,
    /// and gives them back as a JSON object in <see cref="KeyValueItems"/>.
    /// </summary>
    public class KeyValueEditorForm : Form
    {
        private readonly DataGridView mGrid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = true };

        public KeyValueEditorForm(string jsonString)
        {
            Text = "Key Value Editor";
            mGrid.Columns.Add("Key", "Key");
            mGrid.Columns.Add("Value", "Value");
            foreach (var property in JObject.Parse(jsonString).Properties())
            {
                mGrid.Rows.Add(property.Name, property.Value.Type == JTokenType.String ? (string)property.Value : property.Value.ToString(Formatting.None));
            }

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(mGrid);
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The rows of the grid as a JSON object; rows without a key are left out, a key given twice keeps its last value.
        /// </summary>
        public string KeyValueItems
        {
            get
            {
                var result = new JObject();
                foreach (DataGridViewRow row in mGrid.Rows)
                {
                    var key = row.Cells[0].Value as string;
                    if (!string.IsNullOrEmpty(key))
                    {
                        result[key] = Convert.ToString(row.Cells[1].Value) ?? string.Empty;
                    }
                }

                return result.ToString(Formatting.None);
            }
        }
    }
}
