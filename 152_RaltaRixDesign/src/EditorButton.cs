/*
 * A small push button that paints either a combo-box drop arrow or, when IsDialog is set, three
 * small dots. The mouse handlers track a left-button pressed flag that only the arrow style reads,
 * and they repaint whenever that flag changes.
 */
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace RaltaRix.Design;

class EditorButton : Button {

    private bool mDialog;
    private bool mPushed;

    public EditorButton() {
      SetStyle(ControlStyles.FixedHeight, true);
      BackColor = SystemColors.Control;
      ForeColor = SystemColors.ControlText;
      TabStop = false;
      IsDefault = false;
      mDialog = false;
      Cursor = Cursors.Default;
    }

    public bool IsDialog {
      get { return mDialog; }
      set {
        mDialog = value;
        Invalidate();
      }
    }
    /// <summary>
    /// Any mouse button moves the parent control to the back of its own parent's z-order, but only
    /// the left button changes the pressed look.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs arg) {
      base.OnMouseDown(arg);
      if (arg.Button == MouseButtons.Left) {
        mPushed = true;
        Invalidate();
      }
      if (Parent != null) {
        Parent.SendToBack();
      }
    }

    protected override void OnMouseUp(MouseEventArgs arg) {
      base.OnMouseUp(arg);
      if (arg.Button == MouseButtons.Left) {
        mPushed = false;
        Invalidate();
      }
    }

    protected override void OnPaint(PaintEventArgs pe) {
      Graphics g = pe.Graphics;
      Rectangle r = ClientRectangle;
      if (mDialog) {
        base.OnPaint(pe);
        // The three 2-pixel squares sit 4 pixels apart and span 10 pixels, so starting 5 left of
        // centre centres them. A width of 20 puts the squares at x 5, 9 and 13.
        int x = r.X + r.Width / 2 - 5;
        int y = r.Bottom - 5;
        Brush b = new SolidBrush(Enabled ? SystemColors.ControlText : SystemColors.GrayText);
        g.FillRectangle(b, x, y, 2, 2);
        g.FillRectangle(b, x + 4, y, 2, 2);
        g.FillRectangle(b, x + 8, y, 2, 2);
        b.Dispose();
      }
      else {
        // Disabled is checked before pressed, so a disabled button never shows the pushed arrow.
        ControlPaint.DrawComboButton(g, ClientRectangle, !Enabled ? ButtonState.Inactive : mPushed ? ButtonState.Pushed : ButtonState.Normal);
      }
    }
  }
