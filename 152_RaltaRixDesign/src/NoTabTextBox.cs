/*
 * A text box that reports a message as already handled, which skips normal processing, whenever
 * the box is hidden or the message's WParam equals the Tab, Clear or Menu key code.
 */
using System;
using System.Windows.Forms;

namespace RaltaRix.Design;

class NoTabTextBox : TextBox {
  public override bool PreProcessMessage(ref System.Windows.Forms.Message msg) {
    if (!Visible)
      return true;
    else {
      if (msg.WParam == (IntPtr)Keys.Tab)
        return true;
      else if (msg.WParam == (IntPtr)Keys.Clear)
        return true;
      else if (msg.WParam == (IntPtr)Keys.Menu)
        return true;
      else
        return base.PreProcessMessage(ref msg);
    }

  }  
}
