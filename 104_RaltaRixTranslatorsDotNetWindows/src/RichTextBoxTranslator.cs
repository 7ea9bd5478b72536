/*
 * Exposes a Windows Forms RichTextBox to remote callers as IVirtualRichTextBox, covering its RTF
 * content, length limit, read-only flag, appending and clearing. Each call resolves the control
 * from the ObjectUri id through the broker; getters and SetRtf throw when that fails, while the
 * other setters do nothing. The constructor maps WM_CHAR under "CutCopyPasteRTB" in
 * mMessageEvents. The WindowEventMessage override inspects those character messages for Ctrl+C,
 * Ctrl+X and Ctrl+V and raises Copy, Cut or Paste events carrying the control's text.
 */
using RaltaRix.Interop.External.Windows;
using System;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.WindowsForms;
/// <summary>
/// Translator class
/// </summary>
public class RichTextBoxTranslator:
  BaseControlTranslator,
  IVirtualRichTextBox
{
  #region Fields (3)

  /// <summary>
  /// Control characters that WM_CHAR carries when C, X or V is typed with Ctrl held.
  /// </summary>
  private const int TRANSLATED_KEY_C = 0x03;
  private const int TRANSLATED_KEY_X = 0x18;
  private const int TRANSLATED_KEY_V = 0x16;

  #endregion Fields

  #region Constructors (1)

  public RichTextBoxTranslator(
    CVirtualBroker virtualBroker, 
    IInvokeManagementService invokeManagementService) 
    :
      base(virtualBroker, invokeManagementService)
  {
  	// Adds WM_CHAR to the base class's mMessageEvents under this name, so character messages reach
  	// WindowEventMessage.
  	mMessageEvents.Add(HandlerRegistration.WM_CHAR, "CutCopyPasteRTB");
  }

  #endregion Constructors

  #region Methods (13)

    // Public Methods (12) 

  public override bool Supports(object o)
  {
    // Only non-null RichTextBox instances, subclasses included, are supported.
    if (o == null)
      return false;
    if (o is System.Windows.Forms.RichTextBox)
      return true;
    return false;
  }

  public override string VirtualInterfaceTypeName(object o)
  {
    if (Supports(o))
      return "RaltaRix.Virtual.Interfaces.IVirtualRichTextBox,RaltaRix.Virtual.Interfaces";
    return string.Empty;
  }

  public override string TargetTypeName(object o)
  {
    if (Supports(o))
      return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualRichTextBox, RaltaRix.Adapters.Virtual";
    return string.Empty;
  }


  public virtual string GetRtf(ref ObjectUri o)
  {
  	System.Windows.Forms.RichTextBox richTextBox = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RichTextBox);
  	if (richTextBox == null)
		throw new ArgumentNullException("o");
      return richTextBox.Rtf;
  }

  /// <summary>
  /// Unlike the other setters, this throws when the id does not resolve, and it assigns the RTF
  /// markup as given.
  /// </summary>
  public virtual void SetRtf(ref ObjectUri o, string value)
  {
  	System.Windows.Forms.RichTextBox richTextBox = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RichTextBox);
  	if (richTextBox == null)
		throw new ArgumentNullException("o");
      richTextBox.Rtf = value;
  }

  public virtual int GetMaxLength(ref ObjectUri o)
  {
  	System.Windows.Forms.RichTextBox richTextBox = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RichTextBox);
  	if (richTextBox == null)
		throw new ArgumentNullException("o");
      return richTextBox.MaxLength;
  }

  public virtual void SetMaxLength(ref ObjectUri o, int value)
  {
  	System.Windows.Forms.RichTextBox richTextBox = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RichTextBox);
  	if (richTextBox != null)
      richTextBox.MaxLength = value;
  }

  public virtual bool GetReadOnly(ref ObjectUri o)
  {
  	System.Windows.Forms.RichTextBox richTextBox = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RichTextBox);
  	if (richTextBox == null)
		throw new ArgumentNullException("o");
      return richTextBox.ReadOnly;
  }

  public virtual void SetReadOnly(ref ObjectUri o, bool value)
  {
  	System.Windows.Forms.RichTextBox richTextBox = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RichTextBox);
  	if (richTextBox != null)
      richTextBox.ReadOnly = value;
  }

  public virtual int GetTextLength(ref ObjectUri o)
  {
  	System.Windows.Forms.RichTextBox richTextBox = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RichTextBox);
  	if (richTextBox == null)
		throw new ArgumentNullException("o");
      return richTextBox.TextLength;
  }

  /// <summary>
  /// AppendText adds text at the end of the existing content. A failed lookup skips the call
  /// silently.
  /// </summary>
  public virtual void AppendText(ref ObjectUri o, string text)
  {
  	System.Windows.Forms.RichTextBox richTextBox = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RichTextBox);
  	if (richTextBox != null)
      richTextBox.AppendText(text);
  }

  public virtual void Clear(ref ObjectUri o)
  {
  	System.Windows.Forms.RichTextBox richTextBox = (Broker.GetObjectFromId(o.Id) as System.Windows.Forms.RichTextBox);
  	if (richTextBox != null)
      richTextBox.Clear();
  }

    // Protected Methods (1) 

  protected override void WindowEventMessage(
    ref MessageNotification notification, 
    ref bool cancel, 
    ref System.IntPtr result)
  {
    // The base implementation is not called, and cancel and result are never set, so every message
    // passes on to the control unchanged.
    if (notification.Message == HandlerRegistration.WM_CHAR)
    {
      // get the state of the current control buttons
      byte[] buffer = new byte[256];
      // Fills a 256-entry table with the state of each virtual key at the time of this message.
      User.GetKeyboardState(buffer);

      // check to see if the control key was pressed during this event
      int controlKey = buffer[17] & 0x80;
      if (controlKey == 0x80)
      {
        // The window handle is mapped back to its managed control; only its Text and broker id are
        // used below.
        var textBox =
          System.Windows.Forms.Control.FromHandle(notification.WindowHandle);

        if (notification.WParam == TRANSLATED_KEY_V)
        {
          // Every event carries the control's full Text, not the selected part.
          ThrowEvent(Broker.GetObjectId(textBox), "Paste", textBox.Text);
        }
        else if (notification.WParam == TRANSLATED_KEY_C)
        {
          ThrowEvent(Broker.GetObjectId(textBox), "Copy", textBox.Text);
        }
        else if (notification.WParam == TRANSLATED_KEY_X)
        {
          // Ctrl+X raises Copy first and then Cut, so listeners see both events in that order.
          ThrowEvent(Broker.GetObjectId(textBox), "Copy", textBox.Text);
          ThrowEvent(Broker.GetObjectId(textBox), "Cut", textBox.Text);
        }
      }
    }
  }
  #endregion Methods
}
