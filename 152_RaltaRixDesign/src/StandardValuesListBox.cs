/*
 * An owner-drawn list box that draws each item through the owning TypeValueEditor, showing a
 * painted swatch when the editor supports value painting, the value's text, or both. In
 * preview-only mode the swatch fills the row; otherwise a 20-pixel swatch sits to the left of the
 * text.
 */
using System;

using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace RaltaRix.Design;

class StandardValuesListBox : ListBox {

    private TypeValueEditor mEditor;

    public StandardValuesListBox(TypeValueEditor control) {
      mEditor = control;
      BorderStyle = BorderStyle.None;
      IntegralHeight = false;
      DrawMode = DrawMode.OwnerDrawVariable;
    }

    protected override void OnDrawItem(DrawItemEventArgs e) {
      e.DrawBackground();
      // DrawItem can arrive with index -1, for example on an empty list; only the background is
      // drawn then.
      if (e.Index < 0 || e.Index >= Items.Count)
        return;
      object val = Items[e.Index];
      Rectangle r = e.Bounds;

      if (mEditor.mPaintValueSupported) {
        Pen p = new Pen(ForeColor);
        try {
          Rectangle previewBounds = e.Bounds;
          // Taking one pixel off the height keeps the outline's bottom edge inside the row.
          previewBounds.Height -= 1;
          if (mEditor.ShowPreviewOnly) {
            // Full item preview thing...
            previewBounds.X += 2;
            previewBounds.Width -= 5;
          }
          else {
            // With Bounds.X at 0, the swatch spans x 2 to 22 and the text rectangle starts at 22,
            // so the two do not overlap.
            previewBounds.Width = 20;
            previewBounds.X += 2;
            // Make room.
            r.X += 22;
            r.Width -= 22;
          }
          mEditor.Editor.PaintValue(val, e.Graphics, previewBounds);
          e.Graphics.DrawRectangle(p, previewBounds);
        }
        finally {
          p.Dispose();
        }
      }
      // Text is skipped only when preview-only mode and value painting are both on, which is the
      // same case in which the swatch fills the row.
      if (!mEditor.ShowPreviewOnly || !mEditor.mPaintValueSupported) {
        Brush brush = new SolidBrush(e.ForeColor);
        StringFormat fmt = new StringFormat();
        try {
          e.Graphics.DrawString(mEditor.GetValueAsText(val), Font, brush, r, fmt);
        }
        finally {
          brush.Dispose();
          fmt.Dispose();
        }
      }
    }

    protected override void OnMeasureItem(MeasureItemEventArgs e) {
      // OwnerDrawVariable makes the list ask for each item's height, and one pixel is added to the
      // default height.
      e.ItemHeight += 1;
    }

  }
