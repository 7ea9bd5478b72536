/*
 * Maps a PowerBuilder radio-button column's stored codes to their display texts, so a row's choice
 * can be read or set by index, display text or code. Initialize parses the column's "values"
 * property once into mIdDescDictionary; every later member reads or writes the cell through
 * DwParent and converts with that dictionary.
 */
namespace RaltaRix.Adapters.PowerBuilder
{
    using RaltaRix.Adapters.DataGrid;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Virtual;
    using Design;

    [ToolboxBitmap(typeof(RadioButton))] 
    [System.ComponentModel.Designer("RaltaRix.Adapters.PowerBuilder.Design.PowerBuilderRadioButtonColumnDesigner,RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class RadioButtonColumnTarget : ColumnTarget , IDataGridRadioButtonTarget
    {
        /// <summary>
        /// Keyed by stored code; each value is the trimmed display text.
        /// </summary>
        Dictionary<string, string> mIdDescDictionary = new Dictionary<string, string>();
        const String RADIOBUTTON_VALUES = "values";

        public override void Initialize(string name, PowerBuilderDataWindow parent)
        {
            base.Initialize(name, parent);
            InitalizeFields();
        }

        private void InitalizeFields()
        {
            string values = GetProperty(RADIOBUTTON_VALUES);
            // Example: "Yes\tY/No\tN" gives Y→Yes and N→No; entries without exactly one tab are
            // skipped, and a repeated code makes Add throw.
            string[] valuesArray = values.Split('/');
            foreach (string pairs in valuesArray)
            {
                if (!(string.IsNullOrWhiteSpace(pairs)))
                {
                    string[] singleVal = pairs.Split('\t');
                    if (singleVal.Length == 2) 
                    {
                        mIdDescDictionary.Add(singleVal[1], singleVal[0].Trim());
                    }
                }
            }
        }

        public int SelectedIndex(int row)
        {
            string value = DwParent.GetCellValue(row, this.ColumnID);
            // IndexOf gives -1 when the cell value is not a known code.
            return mIdDescDictionary.Keys.ToList().IndexOf(value);
        }

        public string SelectedItem(int row)
        {
            string value = DwParent.GetCellValue(row, this.ColumnID);
            // TryGetValue sets value to null for an unknown code, so null is returned then.
            mIdDescDictionary.TryGetValue(value, out value);
            return value;
        }

        public void SelectItemByText(int row, string strText)
        {
            // With no matching text, FirstOrDefault gives a pair with a null key, which the check
            // below skips, leaving the cell unchanged.
            var selItem = mIdDescDictionary.Where(x => x.Value == strText).FirstOrDefault();
            var itemID = selItem.Key;

            if (!(string.IsNullOrWhiteSpace(itemID)))
            {
                DwParent.SetCellValue(row, this.ColumnID, itemID);
            }
        }

        public void SelectItemByName(int row, string strName)
        {
            // strName is matched against the codes, not the display texts.
            if (mIdDescDictionary.ContainsKey(strName))
            {
                DwParent.SetCellValue(row, this.ColumnID, strName);
            }
        }
    }
}
