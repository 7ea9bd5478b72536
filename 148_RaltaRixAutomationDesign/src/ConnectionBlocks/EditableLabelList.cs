/*
 * A label that picks one of a fixed, sorted set of items through a ComboBoxControl. BeginEdit
 * fills the combo box, selects the current EditValue and reports the selection to OnValueChange
 * both when the selection changes and when focus is lost.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Northwoods.Go;
using System.ComponentModel;
using RaltaRix.Adapters;


namespace RaltaRix.Automation.Design.ConnectionBlocks
{
  /// <summary>
  /// Editable label list.
  /// </summary>
	public class EditableLabelList : EditLabelBase
  {
    private object[] mItems;

    /// <summary>
    /// Gets the type of the edit control.
    /// </summary>
    /// <value>The type of the edit control.</value>
    public override Type EditControlType
    {
      get { return typeof(ComboBoxControl); }
    }

    /// <summary>
    /// </summary>
    /// <param name="items">The items to choose from.</param>
    /// <param name="serviceProvider">for getting editor services, may be null.</param>
    public EditableLabelList(object[] items, IServiceProvider serviceProvider)
      : base(serviceProvider)
    {
      if (items == null)
      {
        throw new ArgumentNullException("items");
      }
      mItems = items;
      // The caller's array is sorted in place. Items that cannot be compared make Array.Sort throw
      // InvalidOperationException.
      Array.Sort(mItems);
    }

    private void comboBox_ValueChanged(object sender, EventArgs e)
    {
      ComboBox comboBox = (ComboBox)sender;
      // With no selection, the value is null and the text is empty.
      string text = "";
      if (comboBox.SelectedItem != null)
      {
        text = comboBox.SelectedItem.ToString();
      }
      OnValueChange(comboBox.SelectedItem, text);
    }

    /// <summary>
    /// Method called when a value for edit manipulations is begun.
    /// </summary>
    /// <param name="editor">Manipulation interface for object.</param>
    protected override void BeginEdit(Control editor)
    {
      ComboBoxControl comboBox = editor as ComboBoxControl;
      if (comboBox == null)
      {
        throw new ArgumentException("Editor must be a ComboBoxControl.");
      }

      comboBox.Items.AddRange(mItems);
      // If EditValue is not among the items, nothing is selected.
      comboBox.SelectedItem = EditValue;

      comboBox.SelectedValueChanged += new EventHandler(comboBox_ValueChanged);
      // Losing focus also reports the selection, so leaving the combo box ends the edit even
      // without a change.
      comboBox.LostFocus += new EventHandler(comboBox_ValueChanged);
      
      comboBox.Focus();
    }
  }
}
