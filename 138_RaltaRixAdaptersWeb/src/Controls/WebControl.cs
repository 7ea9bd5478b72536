using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web.Controls {
  /// <summary>
  /// A control of an HTML element of a web page. It matches the elements of its <see cref="TagName"/>
  /// (or the one of its <see cref="ElementId"/>); the controls of the specific elements (Input, Link,
  /// Table, ...) derive from it.
  /// </summary>
  [DesignerCategory("Code")]
  [ToolboxItem(false)]
  public class WebControl : WebBaseControl, IHierarchyControl {

    private string mTagName;
    private string mElementId;
    private bool mUseElementId;
    private bool mIsContainer;
    private readonly bool mIsTemporary;

    #region ---- Constructors -----------------------------------------------

    /// <summary>
    /// Constructs a new <see cref="WebControl"/> instance.
    /// </summary>
    public WebControl() {
    }

    /// <summary>
    /// Constructs a new <see cref="WebControl"/> instance.
    /// </summary>
    /// <param name="isTemporary">Indicates whether the instance is temporary: made for an element
    /// no control of the project matched (see <see cref="CreateControl"/>).</param>
    public WebControl(bool isTemporary) {
      mIsTemporary = isTemporary;
    }

    #endregion

    #region ---- Events -----------------------------------------------------

    public event EventHandler Click {
      add { this.AddEventHandler(WebBaseControl.ClickEvent, value, delegate { Element.Click += new EventHandler(this.OnClick); }); }
      remove { this.RemoveEventHandler(WebBaseControl.ClickEvent, value, delegate { Element.Click -= new EventHandler(this.OnClick); }); }
    }

    public event CancelEventHandler Clicking {
      add { this.AddEventHandler(WebBaseControl.ClickingEvent, value, delegate { Element.Click += new EventHandler(this.OnClick); }); }
      remove { this.RemoveEventHandler(WebBaseControl.ClickingEvent, value, delegate { Element.Click -= new EventHandler(this.OnClick); }); }
    }

    public event EventHandler DoubleClick {
      add { this.AddEventHandler(WebBaseControl.DoubleClickEvent, value, delegate { Element.DoubleClick += new EventHandler(this.OnDoubleClick); }); }
      remove { this.RemoveEventHandler(WebBaseControl.DoubleClickEvent, value, delegate { Element.DoubleClick -= new EventHandler(this.OnDoubleClick); }); }
    }

    public event CancelEventHandler DoubleClicking {
      add { this.AddEventHandler(WebBaseControl.DoubleClickingEvent, value, delegate { Element.DoubleClick += new EventHandler(this.OnDoubleClick); }); }
      remove { this.RemoveEventHandler(WebBaseControl.DoubleClickingEvent, value, delegate { Element.DoubleClick -= new EventHandler(this.OnDoubleClick); }); }
    }

    public virtual event EventHandler GotFocus {
      add { this.AddEventHandler(WebBaseControl.GotFocusEvent, value, delegate { Element.GotFocus += new EventHandler(this.OnGotFocus); }); }
      remove { this.RemoveEventHandler(WebBaseControl.GotFocusEvent, value, delegate { Element.GotFocus -= new EventHandler(this.OnGotFocus); }); }
    }

    public virtual event EventHandler LostFocus {
      add { this.AddEventHandler(WebBaseControl.LostFocusEvent, value, delegate { Element.LostFocus += new EventHandler(this.OnLostFocus); }); }
      remove { this.RemoveEventHandler(WebBaseControl.LostFocusEvent, value, delegate { Element.LostFocus -= new EventHandler(this.OnLostFocus); }); }
    }

    public event KeyEventHandler KeyDown {
      add { this.AddEventHandler(WebBaseControl.KeyDownEvent, value, delegate { Element.KeyDown += new KeyEventHandler(this.OnKeyDown); }); }
      remove { this.RemoveEventHandler(WebBaseControl.KeyDownEvent, value, delegate { Element.KeyDown -= new KeyEventHandler(this.OnKeyDown); }); }
    }

    public event KeyPressEventHandler KeyPress {
      add { this.AddEventHandler(WebBaseControl.KeyPressEvent, value, delegate { Element.KeyPress += new KeyPressEventHandler(this.OnKeyPress); }); }
      remove { this.RemoveEventHandler(WebBaseControl.KeyPressEvent, value, delegate { Element.KeyPress -= new KeyPressEventHandler(this.OnKeyPress); }); }
    }

    public event KeyEventHandler KeyUp {
      add { this.AddEventHandler(WebBaseControl.KeyUpEvent, value, delegate { Element.KeyUp += new KeyEventHandler(this.OnKeyUp); }); }
      remove { this.RemoveEventHandler(WebBaseControl.KeyUpEvent, value, delegate { Element.KeyUp -= new KeyEventHandler(this.OnKeyUp); }); }
    }

    public event MouseEventHandler MouseDown {
      add { this.AddEventHandler(WebBaseControl.MouseDownEvent, value, delegate { Element.MouseDown += new MouseEventHandler(this.OnMouseDown); }); }
      remove { this.RemoveEventHandler(WebBaseControl.MouseDownEvent, value, delegate { Element.MouseDown -= new MouseEventHandler(this.OnMouseDown); }); }
    }

    public event MouseEventHandler MouseUp {
      add { this.AddEventHandler(WebBaseControl.MouseUpEvent, value, delegate { Element.MouseUp += new MouseEventHandler(this.OnMouseUp); }); }
      remove { this.RemoveEventHandler(WebBaseControl.MouseUpEvent, value, delegate { Element.MouseUp -= new MouseEventHandler(this.OnMouseUp); }); }
    }

    public event EventHandler TextChanged {
      add { this.AddEventHandler(WebBaseControl.TextChangedEvent, value, delegate { Element.TextChanged += new EventHandler(this.OnTextChanged); }); }
      remove { this.RemoveEventHandler(WebBaseControl.TextChangedEvent, value, delegate { Element.TextChanged -= new EventHandler(this.OnTextChanged); }); }
    }

    #endregion

    #region ---- Properties -------------------------------------------------

    /// <summary>
    /// Gets or sets the tag name of the elements this control matches. Taken from the first element
    /// the control attaches to when not set.
    /// </summary>
    [DefaultValue(null)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public string TagName {
      get { return mTagName; }
      set { mTagName = value; }
    }

    /// <summary>
    /// Gets or sets the ID of the element this control matches when <see cref="UseElementId"/> is set.
    /// </summary>
    [DefaultValue(null)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public string ElementId {
      get { return mElementId; }
      set { mElementId = value; }
    }

    /// <summary>
    /// Gets or sets whether the control looks its element up by <see cref="ElementId"/> instead of
    /// going through all the elements of its <see cref="TagName"/>.
    /// </summary>
    [DefaultValue(false)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public bool UseElementId {
      get { return mUseElementId; }
      set { mUseElementId = value; }
    }

    /// <summary>
    /// Gets whether the instance is temporary (made for an element no control matched).
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Never)]
    protected bool IsTemporary {
      get { return mIsTemporary; }
    }

    /// <summary>
    /// Gets the element the control is attached to, or null.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Never)]
    protected HtmlElement Element {
      get { return Target as HtmlElement; }
    }

    /// <summary>
    /// The process hosting the element.
    /// </summary>
    protected override RaltaRix.Adapters.Windows.IWindowsProcess Process {
      get {
        HtmlElement element = Element;
        return element != null ? element.Process : null;
      }
    }

    /// <summary>
    /// Gets or sets the text of the element.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    public virtual string Text {
      get { return VerifyElement().InnerText; }
      set { VerifyElement().InnerText = value; }
    }

    /// <summary>
    /// Gets or sets whether the control is a container of the controls of the elements inside its element.
    /// </summary>
    [DefaultValue(false)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public virtual bool IsContainer {
      get { return mIsContainer; }
      set { mIsContainer = value; }
    }

    /// <summary>
    /// Gets whether the designer may change <see cref="IsContainer"/>.
    /// </summary>
    [Browsable(false)]
    public virtual bool CanModifyIsContainer {
      get { return true; }
    }

    /// <summary>
    /// Gets whether the control has a fixed set of children; false by default.
    /// </summary>
    [Browsable(false)]
    public virtual bool StaticChildren {
      get { return false; }
    }

    #endregion

    #region ---- Methods ----------------------------------------------------

    /// <summary>
    /// Creates the control of the element's kind for an element no control is attached to, and
    /// attaches it to the element (which then returns it as its <see cref="HtmlElement.WebControl"/>).
    /// </summary>
    /// <param name="element">The element.</param>
    /// <param name="adapter">The adapter of the control, or null.</param>
    /// <returns>The temporary control attached to the element.</returns>
    public static WebControl CreateControl(HtmlElement element, IAdapter adapter) {
      if (element == null) {
        throw new ArgumentNullException("element");
      }

      WebControl control = CreateControlForElement(element);
      if (adapter != null) {
        control.Adapter = adapter;
      }
      control.TagName = element.TagName;
      control.Initialize(element);
      return control;
    }

    private static WebControl CreateControlForElement(HtmlElement element) {
      if (element is HtmlInputTextElement) return new TextBox(true);
      if (element is HtmlInputCheckBoxElement) return new CheckBox(true);
      if (element is HtmlInputRadioElement) return new RadioButton(true);
      if (element is HtmlInputHiddenElement) return new HiddenField(true);
      if (element is HtmlInputFileElement) return new FileUploadField(true);
      if (element is HtmlInputImageElement) return new ImageButton(true);
      if (element is HtmlInputButtonElement || element is HtmlInputSubmitElement || element is HtmlInputResetElement) return new Button(true);
      if (element is HtmlInputElement) return new Input(true);
      if (element is HtmlButtonElement) return new BasicButton(true);
      if (element is HtmlSelectElement) return new Select(true);
      if (element is HtmlTextAreaElement) return new TextArea(true);
      if (element is HtmlAnchorElement) return new Link(true);
      if (element is HtmlImageElement) return new Image(true);
      if (element is HtmlFormElement) return new Form(true);
      if (element is HtmlFrameElement) return new Frame(true);
      if (element is HtmlTableElement) return new Table(true);
      if (element is HtmlTableRowElement) return new TableRow(true);
      if (element is HtmlTableHeadCellElement) return new TableHeadCell(true);
      if (element is HtmlTableCellElement) return new TableCell(true);
      if (element is HtmlEmbedElement) return new WebEmbed(true);
      if (element is HtmlObjectElement) return new WebObject(true);
      return new WebControl(true);
    }

    /// <summary>
    /// Returns the element, or throws when the control is not created.
    /// </summary>
    protected virtual HtmlElement VerifyElement() {
      VerifyTarget();
      return Element;
    }

    /// <summary>
    /// Scrolls the element into view, aligned with the top of the window.
    /// </summary>
    public virtual void ScrollIntoView() {
      VerifyElement().ScrollIntoView(true);
    }

    /// <summary>
    /// Matches the control inside the browser's process. The base control has no in-process
    /// matching: it returns true, the control is matched out of process.
    /// </summary>
    /// <param name="provider">The provider of the targets.</param>
    /// <returns>Whether the control is still to be matched out of process.</returns>
    public virtual bool MatchInProcess(ITargetProvider provider) {
      return true;
    }

    /// <summary>
    /// Matches the control's rules against the elements the provider gives for it and collects a
    /// result for each element matched (an element already attached to a control only when
    /// includeAttachedResults is set); without keys, only the match at <see cref="MatchControl.MatchingIndex"/>.
    /// </summary>
    /// <param name="provider">The provider of the targets.</param>
    /// <param name="results">Receives the results.</param>
    /// <param name="useKeys">Whether every match is taken (each one a clone of the control).</param>
    /// <param name="includeAttachedResults">Whether elements already attached to a control are taken.</param>
    /// <returns>Whether the matching could be done; false when the provider has no targets for the control.</returns>
    protected virtual bool MatchInProcess(ITargetProvider provider, List<MatchElementResult> results, bool useKeys, bool includeAttachedResults) {
      ICollection targets = provider.GetTargets(this);
      if (targets == null) {
        return false;
      }

      List<MatchElementResult> matches = new List<MatchElementResult>();
      foreach (object candidate in targets) {
        HtmlElement element = candidate as HtmlElement;
        if (element != null && (includeAttachedResults || !element.IsAttached) && IsMatch(element)) {
          matches.Add(new MatchElementResult(element));
        }
      }

      if (useKeys) {
        results.AddRange(matches);
      }
      else if (this.MatchingIndex >= 0 && this.MatchingIndex < matches.Count) {
        results.Add(matches[this.MatchingIndex]);
      }
      return true;
    }

    /// <summary>
    /// Sets the value the recorder took from the control; for a plain element, its text.
    /// </summary>
    [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public virtual void SetValue(object value) {
      this.Text = RaltaRix.ComponentModel.ConvertHelper.SafeConvert<string>(value);
    }

    /// <summary>
    /// Gets the value the recorder takes from the control; for a plain element, its text.
    /// </summary>
    [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    public virtual object GetValue() {
      return this.Text;
    }

    /// <summary>
    /// Attaches to the element; a control without a tag name takes the element's.
    /// </summary>
    protected override void AttachTarget(ITarget target) {
      lock (this.TargetSynchronizationObject) {
        base.AttachTarget(target);
        HtmlElement element = Element;
        if (mTagName == null && element != null) {
          mTagName = element.TagName;
        }
      }
    }

    /// <summary>
    /// Hooks the element events that have handlers.
    /// </summary>
    protected override void RegisterEvents() {
      base.RegisterEvents();

      HtmlElement element = Element;
      if (element == null) {
        return;
      }
      if (HasHandlers(WebBaseControl.ClickEvent)) element.Click += new EventHandler(this.OnClick);
      if (HasHandlers(WebBaseControl.DoubleClickEvent)) element.DoubleClick += new EventHandler(this.OnDoubleClick);
      if (HasHandlers(WebBaseControl.GotFocusEvent)) element.GotFocus += new EventHandler(this.OnGotFocus);
      if (HasHandlers(WebBaseControl.LostFocusEvent)) element.LostFocus += new EventHandler(this.OnLostFocus);
      if (HasHandlers(WebBaseControl.KeyDownEvent)) element.KeyDown += new KeyEventHandler(this.OnKeyDown);
      if (HasHandlers(WebBaseControl.KeyPressEvent)) element.KeyPress += new KeyPressEventHandler(this.OnKeyPress);
      if (HasHandlers(WebBaseControl.KeyUpEvent)) element.KeyUp += new KeyEventHandler(this.OnKeyUp);
      if (HasHandlers(WebBaseControl.MouseDownEvent)) element.MouseDown += new MouseEventHandler(this.OnMouseDown);
      if (HasHandlers(WebBaseControl.MouseUpEvent)) element.MouseUp += new MouseEventHandler(this.OnMouseUp);
      if (HasHandlers(WebBaseControl.TextChangedEvent)) element.TextChanged += new EventHandler(this.OnTextChanged);
    }

    /// <summary>
    /// Unhooks what <see cref="RegisterEvents"/> hooked.
    /// </summary>
    protected override void UnregisterEvents() {
      HtmlElement element = Element;
      if (element != null) {
        if (HasHandlers(WebBaseControl.ClickEvent)) element.Click -= new EventHandler(this.OnClick);
        if (HasHandlers(WebBaseControl.DoubleClickEvent)) element.DoubleClick -= new EventHandler(this.OnDoubleClick);
        if (HasHandlers(WebBaseControl.GotFocusEvent)) element.GotFocus -= new EventHandler(this.OnGotFocus);
        if (HasHandlers(WebBaseControl.LostFocusEvent)) element.LostFocus -= new EventHandler(this.OnLostFocus);
        if (HasHandlers(WebBaseControl.KeyDownEvent)) element.KeyDown -= new KeyEventHandler(this.OnKeyDown);
        if (HasHandlers(WebBaseControl.KeyPressEvent)) element.KeyPress -= new KeyPressEventHandler(this.OnKeyPress);
        if (HasHandlers(WebBaseControl.KeyUpEvent)) element.KeyUp -= new KeyEventHandler(this.OnKeyUp);
        if (HasHandlers(WebBaseControl.MouseDownEvent)) element.MouseDown -= new MouseEventHandler(this.OnMouseDown);
        if (HasHandlers(WebBaseControl.MouseUpEvent)) element.MouseUp -= new MouseEventHandler(this.OnMouseUp);
        if (HasHandlers(WebBaseControl.TextChangedEvent)) element.TextChanged -= new EventHandler(this.OnTextChanged);
      }

      base.UnregisterEvents();
    }

    // Whether any of the events sharing the target event of eventKey has a handler.
    private bool HasHandlers(object eventKey) {
      EventHandlerList events = this.Events;
      foreach (object associatedEvent in GetAssociatedEvents(eventKey)) {
        if (events[associatedEvent] != null) {
          return true;
        }
      }
      return false;
    }

    #endregion
  }
}
