/*
 * A drop-down type editor that lists an editor's standard values in a StandardValuesListBox and
 * returns the one picked. EditValue takes the editor service from the provider on first use,
 * refills the reused list box, and sizes it from text widths and the editor's bounds. It then
 * shows the list and reads the selection once the drop-down closes. Picking an item raises
 * SelectedIndexChanged, whose handler closes the drop-down.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaltaRix.Design;

class StandardValuesUIEditor : UITypeEditor {

    private TypeValueEditor mEditor;
    private StandardValuesListBox mListbox;
    private IWindowsFormsEditorService mWindowsFormsEditorService;

    public StandardValuesUIEditor(TypeValueEditor mEditor) {
      this.mEditor = mEditor;
    }

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) {
      return UITypeEditorEditStyle.DropDown;
    }

    public override object EditValue(ITypeDescriptorContext context, System.IServiceProvider serviceProvider, object value) {

      // The service is cached from the first provider, and later providers are not queried.
      if (mWindowsFormsEditorService == null)
        mWindowsFormsEditorService =
            (IWindowsFormsEditorService)serviceProvider.GetService(typeof(IWindowsFormsEditorService));

      // Without the service no list can be shown, so the incoming value is returned unchanged.
      if (mWindowsFormsEditorService != null) {
        // The list box is created once and reused, so the change handler is attached only once.
        if (mListbox == null) {
          mListbox = new StandardValuesListBox(mEditor);
          mListbox.SelectedIndexChanged += new EventHandler(OnListBoxChanged);
        }

        object[] values = mEditor.GetStandardValues();
        mListbox.Items.Clear();
        int maxWidth = 0;
        Font font = mListbox.Font;
        using (Graphics g = mListbox.CreateGraphics()) {
          foreach (object val in values) {
            // Nulls and duplicates found by Items.Contains are skipped; for example, the values
            // {A, null, A} list only A.
            if ((val != null) && (!mListbox.Items.Contains(val))) {
              string s = mEditor.GetValueAsText(val);
              // Text width is measured only when text will be drawn. In preview-only mode maxWidth
              // stays 0, so the editor's width wins below.
              if (!mEditor.ShowPreviewOnly) {
                maxWidth = (int)Math.Max(maxWidth, g.MeasureString(s, font).Width);
              }

              mListbox.Items.Add(val);
            }
          }
        }
        if (mEditor.mPaintValueSupported) {
          // This leaves room for the swatch, which together with its 2-pixel margin ends 22 pixels
          // in.
          maxWidth += 24; // Approximation.
        }

        Rectangle r = mEditor.Bounds;
        mListbox.SelectedItem = value;
        // The height is the preferred height capped at 200 pixels but never less than one line: a
        // preferred height of 350 gives 200, and an empty list gives the font height plus 2.
        mListbox.Height = Math.Max(font.Height + 2, Math.Min(200, mListbox.PreferredHeight));
        // The list is never narrower than the editor's bounds.
        mListbox.Width = Math.Max(maxWidth, r.Width);
        // DropDownControl returns once the drop-down is closed, so the lines after it see the
        // final selection.
        mWindowsFormsEditorService.DropDownControl(mListbox);
        // When nothing is selected, the original value is kept.
        if (mListbox.SelectedItem != null)
          return mListbox.SelectedItem;
        else
          return value;
      }
      else
        return value;
    }

    private void OnListBoxChanged(object sender, EventArgs e) {
      mWindowsFormsEditorService.CloseDropDown();
    }
  }
