/*
 * Wraps a TEXTAREA element in a control whose properties read and write the native element
 * directly rather than keeping their own copies. Every property except FormElement first calls
 * VerifyElement and then goes through TextAreaElement, which casts the attached Element and yields
 * null for any other element type. GetAllowedTargetType names the same element type that cast
 * expects. GetValue and SetValue route through Text, so recorder-style access follows the same
 * checked path as direct property use.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.Controls {
  /// <summary>
  /// A displayable proxy for an HTML TEXTAREA control
  /// </summary>
  [ToolboxBitmap(typeof(TextArea), "TextArea.bmp")]
  [DesignerCategory("Code")]
  [ToolboxItem(false)]
  public class TextArea : WebControl, IFormControl {

    #region ---- Construction -----------------------------------------------
    
    /// <summary>
    /// Initializes a new instance of the TextArea class.
    /// </summary>
    /// <param name="isTemporary">Whether the control is temporary</param>
    public TextArea(bool isTemporary) : base(isTemporary) { }

    /// <summary>
    /// Initializes a new instance of the TextArea class.
    /// </summary>
    public TextArea() { }

    #endregion ---- Construction

    /// <summary>
    /// Provides internal access to the HTML element as an HtmlTextAreaElement, allowing us to get
    /// and set values on the native element.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    protected HtmlTextAreaElement TextAreaElement {
      // The as-cast never throws: it gives null when no element is attached or the element is of
      // another type, which is why the other accessors call VerifyElement before dereferencing it
      // and FormElement tests for null.
      get { return this.Element as HtmlTextAreaElement; }
    }

    /// <summary>
    /// HTML Name = OPTIONAL : Specifies the name of a form element
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Runtime)]
    public string HtmlName {
      get {
        VerifyElement();
        // The name is read live from the element and never cached on the control, so a change made
        // by page script is seen on the next read.
        return TextAreaElement.Name;
      } set {
        VerifyElement();
        TextAreaElement.Name = value;
      }
    }

    /// <summary>
    /// The text of the HTML element corresponding to this TEXTAREA control
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Runtime)]
    public override string Text {
      get {
        VerifyElement();
        // Text maps to the element's current Value, which follows the user's edits, while
        // DefaultText maps to DefaultValue, the element's initial content.
        return TextAreaElement.Value;
      } set {
        VerifyElement();
        // Writing here replaces the whole current content of the element in one assignment.
        TextAreaElement.Value = value;
      }
    }

    /// <summary>
    /// HTML DefaultValue = OPTIONAL : Specifies the initial value of an element
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public string DefaultText {
      get {
        VerifyElement();
        return TextAreaElement.DefaultValue;
      } set {
        VerifyElement();
        TextAreaElement.DefaultValue = value;
      }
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
        // ReadOnly is passed straight to the element; it stops user edits in the page, but the
        // Text setter still writes the element's Value directly.
        return TextAreaElement.ReadOnly;
      } set {
        VerifyElement();
        TextAreaElement.ReadOnly = value;
      }
    }

    /// <summary>
    /// HTML Columns = OPTIONAL : Specifies the visible width of a text area
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Runtime)]
    public int Columns {
      get {
        VerifyElement();
        // Columns and Rows are passed through with no range checking here, so any limits are those
        // the element itself applies.
        return TextAreaElement.Columns;
      } set {
        VerifyElement();
        TextAreaElement.Columns = value;
      }
    }

    /// <summary>
    /// HTML Rows = OPTIONAL : Specifies the visible number of lines in a text area
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Runtime)]
    public int Rows {
      get {
        VerifyElement();
        return TextAreaElement.Rows;
      } set {
        VerifyElement();
        TextAreaElement.Rows = value;
      }
    }

    /// <summary>
    /// HTML Wrap = OPTIONAL : Specifies how the text in a text area is to be wrapped when submitted in a form
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Runtime)]
    public bool WrapText {
      get {
        VerifyElement();
        // WrapText is a bool, so the element's wrap setting is exposed only as on or off.
        return TextAreaElement.Wrap;
      } set {
        VerifyElement();
        TextAreaElement.Wrap = value;
      }
    }

    /// <summary>
    /// Provides internal access to the HTML element's parent FORM element
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public HtmlFormElement FormElement {
      // Unlike the other properties this getter skips VerifyElement and returns null instead of
      // failing when no TEXTAREA element is attached.
      get {
        HtmlFormElement formElement = null;
        if (this.TextAreaElement != null) {
          formElement = this.TextAreaElement.FormElement;
        }
        return formElement;
      }
    }

    /// <summary>
    /// Returns the required target element's type associated with that of the control
    /// </summary>
    /// <returns>The required target element's type</returns>
    protected override Type GetAllowedTargetType() {
      // This type must agree with the cast in TextAreaElement; a target of any other type would
      // leave that property null.
      return typeof(HtmlTextAreaElement);
    }

    /// <summary>
    /// Returns the current value of the control
    /// </summary>
    /// <returns>The current value of the control</returns>
    [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public override object GetValue() {
      // Returns the string from Text boxed as object, so the read goes through VerifyElement like
      // a direct property read.
      return this.Text;
    }

    /// <summary>
    /// Sets the value of the control
    /// </summary>
    /// <param name="value">The value of the control</param>
    [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public override void SetValue(object value) {
      // The incoming object is converted to a string by ConvertHelper.SafeConvert before being
      // written through the Text setter.
      this.Text = RaltaRix.ComponentModel.ConvertHelper.SafeConvert<string>(value);
    }
  }
}
