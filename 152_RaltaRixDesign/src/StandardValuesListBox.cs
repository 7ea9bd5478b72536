using System;

using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace RaltaRix.Design;

/// <summary>
/// Owner-drawn list of standard values, each with an optional painted preview and its text.
/// </summary>
class StandardValuesListBox : ListBox {

    private TypeValueEditor mEditor;

    public StandardValuesListBox(TypeValueEditor control) {
      mEditor = control;
      BorderStyle = BorderStyle.None;
      // Lets the list take the exact height the UI editor assigns instead of whole rows.
      IntegralHeight = false;
      DrawMode = DrawMode.OwnerDrawVariable;
    }

    protected override void OnDrawItem(DrawItemEventArgs e) {
      e.DrawBackground();
      // The background is drawn even for an out-of-range index, so the row is still cleared.
      if (e.Index < 0 || e.Index >= Items.Count)
        return;
      object val = Items[e.Index];
      Rectangle r = e.Bounds;

      if (mEditor.mPaintValueSupported) {
        Pen p = new Pen(ForeColor);
        try {
          Rectangle r2 = e.Bounds;
          // One pixel less so the preview frame's bottom edge stays within the item.
          r2.Height -= 1;
          if (mEditor.ShowPreviewOnly) {
            // Full item preview thing...
            r2.X += 2;
            r2.Width -= 5;
          }
          else {
            // A 20 px preview at X+2 and the text moved 22 px. With bounds from 0 the preview
            // spans 2 to 22 and the text starts at 22.
            r2.Width = 20;
            r2.X += 2;
            // Make room.
            r.X += 22;
            r.Width -= 22;
          }
          mEditor.Editor.PaintValue(val, e.Graphics, r2);
          e.Graphics.DrawRectangle(p, r2);
        }
        finally {
          p.Dispose();
        }
      }
      // Text is drawn unless a painted preview alone stands for the value.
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
      e.ItemHeight += 1;
    }

  }
