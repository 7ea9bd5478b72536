/*
 * A button whose face previews the owning editor's current value. It fills the editor's back
 * colour, lets the editor's Editor paint the value, and then draws an outline.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaltaRix.Design
{
  class PreviewControl : Button {
    private TypeValueEditor mEditor;

    public PreviewControl(TypeValueEditor mEditor) {
      this.mEditor = mEditor;
      Cursor = Cursors.Default;
    }
    protected override void OnPaint(PaintEventArgs pe) {
      Rectangle rect = ClientRectangle;
      Brush brush = new SolidBrush(mEditor.BackColor);
      pe.Graphics.FillRectangle(brush, rect);
      brush.Dispose();
      mEditor.Editor.PaintValue(mEditor.Value, pe.Graphics, rect);
      // Width and height are reduced by 1 so the outline's right and bottom edges fall inside the
      // client area.
      pe.Graphics.DrawRectangle(SystemPens.WindowText, rect.X, rect.Y,
        rect.Width - 1, rect.Height - 1);
    }
  }
}
