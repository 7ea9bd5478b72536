/*
 * Exposes a single-line text input as a control whose properties read and write the underlying
 * input element through the InputElement member inherited from Input. Each accessor calls
 * VerifyElement before touching InputElement. GetValue and SetValue reuse Text, so recorder access
 * takes the same path. Password handling is split: IsPassword reports the element's type on
 * demand, while InherentlySensitive combines that type with a stored flag.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.Controls {
  /// <summary>
  /// A displayable proxy for an HTML TEXT input control
  /// </summary>
  [ToolboxBitmap(typeof(TextBox), "TextBox.bmp")]
  [DesignerCategory("Code")]
  [ToolboxItem(false)]
  public class TextBox : Input {

    #region ---- Construction -----------------------------------------------

    /// <summary>
    /// Initializes a new instance of the TextBox class.
    /// </summary>
    /// <param name="isTemporary">Whether the control is temporary</param>
    public TextBox(bool isTemporary) : base(isTemporary) { }

    /// <summary>
    /// Initializes a new instance of the TextBox class.
    /// </summary>
    public TextBox() { }

    #endregion ---- Construction

    /// <summary>
    /// HTML Type = INPUT : Specifies a text input field
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Runtime)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public bool IsPassword {
      // Computed from the element's type on every call; there is no setter, so a text box cannot
      // be turned into a password field through this control.
      get { VerifyElement(); return this.InputElement.Type == InputType.Password; }
    }

    /// <summary>
    /// Maximum number of characters to display
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Runtime)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public int MaxLength {
      // MaxLength limits how much content the element accepts and is passed straight through with
      // no range checking here.
      get { VerifyElement(); return this.InputElement.MaxLength; }
      set { VerifyElement(); this.InputElement.MaxLength = value; }
    }

    /// <summary>
    /// HTML ReadOnly = OPTIONAL : Specifies that an input field should be read-only
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Runtime)]
    public bool ReadOnly {
      get {
        VerifyElement();
        return this.InputElement.ReadOnly;
      }
      set {
        VerifyElement();
        this.InputElement.ReadOnly = value;
      }
    }

    /// <summary>
    /// HTML Size = OPTIONAL : Specifies the width of an input field
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Runtime)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public int Size {
      get { VerifyElement(); return this.InputElement.Size; }
      // Size is the visible width of the field in characters and is separate from MaxLength, which
      // limits the content; it is passed through unchecked.
      set { VerifyElement(); this.InputElement.Size = value; }
    }

    /// <summary>
    /// HTML DefaultValue = OPTIONAL : Specifies the initial value of an element
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public string DefaultText {
      get { VerifyElement(); return this.InputElement.DefaultValue; }
      set { VerifyElement(); this.InputElement.DefaultValue = value; }
    }

    /// <summary>
    /// The value of the HTML element corresponding to this TextBox control
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Runtime)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [Sensitive]
    public override string Text {
      // Marked Sensitive because it reads the element's live Value, which for a password input
      // holds the typed password.
      get { VerifyElement(); return this.InputElement.Value; }
      set { VerifyElement(); this.InputElement.Value = value; }
    }

    /// <summary>
    /// Gets or sets the password indicator (which determines behavior of recorder, and external features
    /// of the control)
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(false)]
    public override bool InherentlySensitive {
      get {
        // The null-conditional skips the check when no element is attached; a password element
        // forces the flag to true and writes that back into the field.
        if (this.InputElement?.Type == InputType.Password) {
          mInherentlySensitive = true;
        }
        // Once latched, the field stays true even if the element later changes type, until the
        // setter assigns false. While the element is a password input an assigned false is
        // overridden on the next read; for example, setting false on a password box and then
        // reading gives true.
        return mInherentlySensitive;
      }
      set { mInherentlySensitive = value; }
    }
    private bool mInherentlySensitive;

    /// <summary>
    /// Returns the required target element's type associated with that of the control
    /// </summary>
    /// <returns>The required target element's type</returns>
    protected override Type GetAllowedTargetType() {
      // Only input text elements are accepted as targets for this proxy, matching the InputElement
      // members the properties rely on.
      return typeof(HtmlInputTextElement);
    }

    /// <summary>
    /// Returns the current value of the control
    /// </summary>
    /// <returns>The current value of the control</returns>
    [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public override object GetValue() {
      return this.Text;
    }

    /// <summary>
    /// Sets the value of the control
    /// </summary>
    /// <param name="value">The value of the control</param>
    [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public override void SetValue(object value) {
      // Converts the value to a string via ConvertHelper.SafeConvert and writes it through Text,
      // so the write also passes VerifyElement.
      this.Text = RaltaRix.ComponentModel.ConvertHelper.SafeConvert<string>(value);
    }
  }
}
