/*
 * Adds password-mask handling to the shared edit-control target. PasswordChar is read and written
 * with the edit messages, IsPassword maps it to a flag, and that flag is published in the control
 * metadata and marks the control as inherently sensitive.
 */
using Torrovio.Interop;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models.Application;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.Targets
{
  [Designer("RaltaRix.Adapters.Windows.Design.TextBoxDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
  [ToolboxBitmap(typeof(System.Windows.Forms.TextBox))]
  public class TextBox : TextBoxBase, ITextBoxTarget, ISensitiveControl
  {
    private const char PASSWORD_CHAR = '*';
    private const Int32 EM_SETPASSWORDCHAR = 0x00CC;
    private const Int32 EM_GETPASSWORDCHAR = 0x00D2;

    public bool IsPassword
    {
      get
      {
        // A zero mask character means the text is shown in clear, so any non-zero value counts as
        // a password field.
        Int32 chr = PasswordChar;
        return chr != 0;
      }
      set
      {
        // Turning the flag on always uses '*'; turning it off sends zero, which removes the mask.
        Int32 chr = value ? PASSWORD_CHAR : 0;
        PasswordChar = (Char)chr;
      }
    }

    public Char PasswordChar
    {
      get
      {
        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
          "TextBox.get_PasswordChar - SendMessage - {0}, msg: EM_GETPASSWORDCHAR, wParam: 0, lParam: 0",
          WindowHelper.HwndToString(Handle));
        return (Char)SendMessage(EM_GETPASSWORDCHAR, 0, 0);
      }
      set
      {
        Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, Adapter, null,
          "TextBox.set_PasswordChar - SendMessage - {0}, msg: EM_SETPASSWORDCHAR, wParam: {1}, lParam: 0",
          WindowHelper.HwndToString(Handle), value);
        SendMessage(EM_SETPASSWORDCHAR, value, 0);
      }
    }

    #region ITargetBase Members
    public override void AddControlMetadata(ControlModel controlModel)
    {
      if (controlModel == null) throw new ArgumentNullException(nameof(controlModel));

      base.AddControlMetadata(controlModel);

      controlModel.Metadata["IsPassword"] = IsPassword;
    }
    #endregion

    #region ISensitiveControl Members
    [Browsable(false)]
    public bool InherentlySensitive
    {
      // Sensitivity follows the live mask, so it changes whenever the window's password character
      // is set or cleared.
      get { return IsPassword; }
    }
    #endregion
  }
}
