/*
 * A diagram text label that opens an in-place editor on a single click and writes the edited value
 * back, optionally inside a designer transaction. The full text is kept in mActualText. Its
 * displayed form is derived from it: RevealedText is cut to fit one line or to the line and
 * character limits, and when IsSensitiveData is set, SensitiveDataText replaces it. DoEdit sizes
 * and opens an EditGoControl, pauses global commands and hands the control to the derived
 * BeginEdit. The derived class routes editor events to OnValueChange or OnLeaveEditor, which
 * resume commands and make the parent block movable again. While OnValueChange propagates a new
 * value, the EditValueChanging flag makes EditGoControl hold back disposing the editor control
 * until its next Paint.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Northwoods.Go;
using System.Drawing;
using RaltaRix.Utils.Extensions;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Adapters;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using Torrovio.RaltaRix.Design;
using RaltaRix.Utils;


namespace RaltaRix.Automation.Design.ConnectionBlocks
{
  /// <summary>
  /// Base class for edit block label.
	/// </summary>
  public abstract class EditLabelBase : GoText
  {
    #region Constants
    private const int MAX_VISIBLE_LINES = 20;
    /// <summary>
    /// 800 characters. This limit is checked only when the line limit did not already cut the text.
    /// </summary>
    private const int MAX_VISIBLE_CHARS = 20 * 40; 
    #endregion

    /// <summary>
    /// Gets the type of control to use to edit the EditValue.
    /// </summary>
    /// <value>The type of the edit control.</value>
    public abstract Type EditControlType { get; }

    /// <summary>
    /// Called when the Text property of this object is about to be edited.
    /// <returns>False if the label cannot be edited.</returns>
    /// </summary>
    public event CancelEventHandler StartEditing;

    /// <summary>
    /// Method called when a value for edit manipulations is begun.
    /// </summary>
    /// <param name="editor">Manipulation interface for object.</param>
    protected abstract void BeginEdit(Control editor);

    /// <summary>
    /// Update the tooltip.
    /// </summary>
    public virtual void UpdateToolTip()
    {
      // The tooltip shows the full stored text, not the shortened or masked text that is
      // displayed.
      this.ToolTip = mActualText;
    }

    /// <summary>
    /// Gets the tooltip.
    /// </summary>
    /// <value>The tooltip.</value>
    [Browsable(false)]
    public string ToolTip { get; set; } = string.Empty;

    /// <summary>
    /// Called to get ToolTip text.
    /// <returns>null or the text to show in a tool tip.</returns>
    /// </summary>
    public override string GetToolTip(GoView view)
    {
      // A sensitive label never shows a tooltip, whatever ToolTip holds.
      if (this.IsSensitiveData)
      {
        return string.Empty;
      }

      return this.ToolTip;
    }

    /// <summary>
    /// Occurs when the edited value has changed.
    /// </summary>
    public event EventHandler ValueChanged;

    #region Data Members
    /// <summary>
    /// Gets or sets a value indicating whether edit is allowed.
    /// </summary>
    /// <value><c>true</c> if allow edit; otherwise, <c>false</c>.</value>
    protected bool mAllowEdit = true;
    /// <summary>
    /// Ensures minimum control width, if in parenthesis and smaller
    /// than the width of these bounds
    /// </summary>
    protected float mMinimumEditorWidth = 30;
    /// <summary>
    /// Ensures maximum control width.
    /// </summary>
    protected float mMaximumEditorWidth = 200;
    /// <summary>
    /// The master text.
    /// </summary>
    protected string mActualText;
    /// <summary>
    /// The edited value.
    /// </summary>
    protected object mEditValue;
    /// <summary>
    /// The active edit control.
    /// </summary>
    protected GoControl mEditor;
    /// <summary>
    /// The designer view hosting the label.
    /// </summary>
    protected AutomationDesignerControl mView;
    /// <summary>
    /// The service provider for getting editor services.
    /// </summary>
    protected IServiceProvider mServiceProvider;
    /// <summary>
    /// Indicates whether the value is sensitive data.
    /// </summary>
    protected bool mIsSensitiveData;
    #endregion

    /// <summary>
    /// Gets the site of the automation shown in the view.
    /// </summary>
    /// <value>The site, or null if not available.</value>
    protected ISite Site
    {
      get
      {
        // The site is found by walking view, document and Automator, and it is null if any link is
        // missing. OnValueChange and ChangeValueInTransaction stop early on that null.
        AutomationDesignerControl view = mView;
        if (view == null)
        {
          return null;
        }
        AutomationDocument document = view.AutomationDocument;
        if (document == null)
        {
          return null;
        }
        IComponent automator = (IComponent)document.Automator;
        if (automator == null)
        {
          return null;
        }
        return automator.Site;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether to allow edits.
    /// </summary>
    /// <remarks>disabling edits prevents context menu from showing in BaseParamBlock</remarks>
    /// <value><c>true</c> if allow edit; otherwise, <c>false</c>.</value>
    public bool AllowEdit
    {
      get { return mAllowEdit; }
      set { mAllowEdit = value; }
    }

    /// <summary>
    /// Gets or sets the text shown in place of sensitive data.
    /// </summary>
    /// <value>The sensitive data text.</value>
    public string SensitiveDataText
    {
      get { return mSensitiveDataText; }
      set
      {
        // Assigning the same text does nothing, so the label is not laid out again.
        if (value == mSensitiveDataText)
        {
          return;
        }

        mSensitiveDataText = value;
        // The masking is applied again at once, so the displayed text switches to the new
        // placeholder.
        this.ValidateTextSensitivity();
      }
    }
    private string mSensitiveDataText = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether sensitive data.
    /// </summary>
    /// <value><c>true</c> if this instance is sensitive data; otherwise, <c>false</c>.</value>
    public bool IsSensitiveData
    {
      get { return mIsSensitiveData; }
      set
      {
        // Switching sensitivity swaps the displayed text between SensitiveDataText and
        // RevealedText without recomputing the layout.
        if (value == mIsSensitiveData)
        {
          return;
        }

        mIsSensitiveData = value;
        this.ValidateTextSensitivity();
      }
    }

    /// <summary>
    /// Shall the changed value wrapped in a transaction.
    /// </summary>
    /// <remarks>
    /// By also notifing the designer that a transaction is ongoing,
    /// it can possibly enable undo, designer dirty flag, etc.
    /// </remarks>
    public bool WrapChangesInTransaction
    {
      get
      {
        return mWrapChangesInTransaction;
      }
      set
      {
        mWrapChangesInTransaction = value;
      }
    }

    /// <summary>
    /// Gets or sets value of text.
    /// </summary>
    /// <value>The text.</value>
    [SuppressMessage("Microsoft.Naming", "CA1720", Justification = "KISS")]
    public override string Text
    {
      // The getter returns the displayed text, which may be truncated, wrapped or masked, rather
      // than mActualText.
      get { return base.Text; }
      set
      {
        // The original text is stored first, because the tooltip and any re-layout after
        // MaximumEditorWidth changes start from it.
        mActualText = value;
        if (this.AllowMultiLine)
        {
          this.SetWrappedText(mActualText);
        }
        else
        {
          this.SetText(mActualText);
        }
      }
    }

    /// <summary>
    /// Gets or sets value being edited.
    /// </summary>
    /// <value>The edit value.</value>
    public object EditValue
    {
      get { return mEditValue; }
      set { mEditValue = value; }
    }

    /// <summary>
    /// Gets or sets minimum width of label.
    /// </summary>
    /// <value>Minimum editor width.</value>
    public float MinimumEditorWidth
    {
      get { return mMinimumEditorWidth; }
      set { mMinimumEditorWidth = value; }
    }

    /// <summary>
    /// Gets or sets maximum width of label.
    /// </summary>
    /// <value>Maximum width.</value>
    public float MaximumEditorWidth
    {
      get { return mMaximumEditorWidth; }
      set
      {
        if (mMaximumEditorWidth != value)
        {
          // Assigning Text again lays out the original text with the new width limit.
          mMaximumEditorWidth = value;
          this.Text = mActualText;
        }
      }
    }

    /// <summary>
    /// this is to prevent the overlapped redrawing when an edit value has changed
    /// during that operation, GoControl will dispose of the current control (EditControl)
    /// However, it paints afterward and its default behavior is to re-paint the edit
    /// control (when a corresponding flag is true, EditorDirty) In such a case, we do
    /// NOT want to paint the edit control again so we look for this set and work with
    /// the GoControl to prevent that unnecessary repainting, if set
    /// </summary>
    internal bool EditValueChanging
    {
      // EditGoControl.DisposeControl reads this to decide whether to defer disposal.
      get { return mEditValueChanging; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether allow multi-line text.
    /// </summary>
    /// <value><c>true</c> if allow multi-line text; otherwise, <c>false</c>.</value>
    public bool AllowMultiLine { get; set; }

    /// <summary>
    /// Gets the revealedText - This is required if the length is shorter than minVisbleChars.
    /// </summary>
    /// <value>The text shown when the data is not sensitive.</value>
    public string RevealedText { get; private set; }

    /// <summary>
    /// This is the width restored by ValidateTextSensitivity when the data is not sensitive and the
    /// label does not auto-resize.
    /// </summary>
    private float mRevealedTextWidth;
    private bool mEditValueChanging;
    private bool mWrapChangesInTransaction = true;

    /// <summary>
    /// </summary>
    /// <param name="serviceProvider">for getting editor services, may be null.</param>
    public EditLabelBase(IServiceProvider serviceProvider)
    {
      mServiceProvider = serviceProvider;
      // The base text object's own editing is turned off, so edits go only through the editor
      // control that DoEdit creates.
      this.Editable = false;
    }

    /// <summary>
    /// Handles editing the value.
    /// </summary>
    protected void DoEdit(GoView view)
    {
      if (view == null)
      {
        throw new ArgumentNullException("view");
      }
      // Nothing is edited in a view that does not allow objects to be resized.
      if (!view.CanResizeObjects())
      {
        return;
      }

      // must not call EndEdit here since TypeEditorControl may need to use the current
      // edit control, treat it like the last EditControl

      CancelEventArgs e = new CancelEventArgs(false);
      // Any StartEditing subscriber can veto the edit by setting Cancel.
      if (this.StartEditing != null)
      {
        this.StartEditing(this, e);
        if (e.Cancel)
          return;
      }

      // An editor for this label is already open. It stays set until OnValueChange or the derived
      // leave handler clears it, so repeated clicks don't stack editors.
      if (mEditor != null)
        return; // since we are still in progress!

      IEditControl endableView = view.EditControl as IEditControl;
      // An editor open elsewhere in the view must end successfully first. If EndEdit returns
      // false, this edit is abandoned.
      if (endableView != null && !endableView.EndEdit())
        return;

      // must disable way-far-below top subconnection block
      this.ParentNode.Movable = false;

      PointF finalPosition;
      SizeF fixedSize;

      // A narrow label gets a minimum-width editor centred over it. For example, with Width 20 and
      // minimum 30, the editor is 30 wide and starts (30-20)/2 = 5 units to the left.
      if (this.Width < mMinimumEditorWidth)
      {
        fixedSize = new SizeF(mMinimumEditorWidth, this.Height);
        float left = this.Left - ((mMinimumEditorWidth - this.Width) / 2.0f);
        finalPosition = new PointF(left, this.Top);
      }
      else
      {
        finalPosition = this.Position;
        // Labels on a BaseParamBlock edit at their own size. All other labels use the maximum
        // editor width whatever their text width.
        fixedSize = this.ParentNode is BaseParamBlock ?
          this.Size :
          new SizeF(mMaximumEditorWidth, this.Height);
      }

      mEditor = new EditGoControl(this);
      mEditor.ControlType = this.EditControlType;
      mEditor.Top = this.Top;
      mEditor.Position = finalPosition;
      mEditor.Size = fixedSize;
      mEditor.EditedObject = this;

      // take the view's focus
      view.EditControl = mEditor;

      Control control = mEditor.GetControl(view);
      // The control size is truncated to whole pixels.
      control.Size = fixedSize.ToSize();
      control.Location = Point.Truncate(control.Location);

      IStudioCommandController service =
        mServiceProvider.GetService<IStudioCommandController>(true);
      // Global commands stay paused while the editor is open. OnValueChange or OnLeaveEditor
      // resumes them.
      service.PauseGlobalCommands();
      // BeginEdit runs last, so the derived class receives the control already sized and
      // registered with the view.
      this.BeginEdit(control);
    }

    /// <summary>
    /// Handles editing the value in the view that shows the parent block's automation.
    /// </summary>
    public void DoEdit()
    {
      // The view is found from the parent block: its host's design component, then its site, then
      // the IAutomationView service. With no site the view is null, and DoEdit(view) throws
      // ArgumentNullException.
      IConnectionBlock block = (IConnectionBlock)ParentNode;
      Automator automator = (Automator)HierarchyHelper.GetDesignComponentForInstance(
        (IComponent)block.ConnectableHost);
      ISite site = automator.Site;
      IAutomationView automationView = site == null ?
        null :
        site.GetService<IAutomationView>(true);
      AutomationDesignerControl view = (AutomationDesignerControl)automationView;
      // mView is stored before editing, because the value and leave callbacks use it to clear the
      // view's edit control.
      mView = view;
      this.DoEdit(view);
    }

    internal void OnValueChange(object value, string valueText)
    {
      // just in case somehow this guy is called when we have freshly reloaded
      // the studio window and no more designtmie step information...
      if (this.Site == null)
      {
        // Without a site the call ends here, before commands are resumed or the editor is
        // released.
        return;
      }

      IStudioCommandController service =
        mServiceProvider.GetService<IStudioCommandController>(true);
      // From here the edit is over. The commands paused in DoEdit are resumed and the parent block
      // can move again.
      service.ResumeGlobalCommands();
      this.ParentNode.Movable = true;

      // No editor is open, so the value did not come from this label's editor. Only a custom
      // design value on a dragged EditableFittingBlock updates the text, using that property's
      // alias name.
      if (mEditor == null)
      {
        // This if section is not needed for connectionblocks, but is required for derived labels.
        // Since the derived label may not necessarily make use of the check bellow update its value
        // anyway. I suspect that we could always update the GUI value here even if the edit control isn't known.
        ICustomDesignValue customDesignValue = value as ICustomDesignValue;

        if (customDesignValue != null)
        {
          EditableFittingBlock newNode = this.DraggingObject as EditableFittingBlock;
          if (newNode != null)
          {
            string propName = (newNode.PropInfo as DynamicPropertyInfo).AliasName;
            this.Text = customDesignValue.GetCustomDisplayValue(propName);
          }
        }

        return;
      }

      // If both values are null, nothing changed. The editor is released and the view's edit
      // control is cleared, but ValueChanged is not raised.
      if (mEditValue == null && value == null)
      {
        mEditor.EditedObject = null;
        mEditor = null;
        mView.EditControl = null;
      }
      else if (value == null || !value.Equals(mEditValue))
      {
        // set this value
        mEditValue = value;
        // The new value is stored and shown first. Then the editor is detached and the view drops
        // its edit control, which can lead to the control being disposed.
        this.Text = valueText;
        mEditor.EditedObject = null;
        mEditor = null;
        mView.EditControl = null;

        // While the flag is set, EditGoControl queues the control instead of disposing it. The
        // finally block clears the flag even if the change throws.
        mEditValueChanging = true;
        try
        {
          // assuming editValue was only changed once per change event (not always true tho)
          // no worries, if we already felt the need to try to call on this code
          // it means the edit value had changed and sits within a transaction BUT that
          // was closer to the TypeEditor than here, so we are not protecting anything here
          // but we effectively got an extraneous transaction here (which got handled fine
          // though in that the enclosed Begin/End set of XAF changes resulted in a single undo
          // XAF transaction)
          if (mWrapChangesInTransaction)
          {
            ChangeValueInTransaction(value, valueText);
          }
          else
          {
            ChangeValue(value, valueText);
          }
        }
        finally
        {
          mEditValueChanging = false;
        }
      }

      // This runs on every path past the editor check. When value equals a non-null EditValue,
      // neither branch runs, so the editor stays attached and only this event fires.
      this.mView.RaiseObjectEdited(this);
    }

    /// <summary>
    /// Called when the editor is left.
    /// </summary>
    protected void OnLeaveEditor()
    {
      // The parent may already be gone when the editor loses focus.
      if (this.ParentNode != null)
      {
        this.ParentNode.Movable = true;
      }

      IStudioCommandController service =
        mServiceProvider.GetService<IStudioCommandController>(true);
      // This pairs with PauseGlobalCommands in DoEdit.
      service.ResumeGlobalCommands();
    }

    /// <summary>
    /// Assigns value.
    /// </summary>
    protected void ChangeValue(object value, string valueText)
    {
      if (ValueChanged != null)
      {
        // Handlers run before mActualText and the tooltip are updated. By then OnValueChange has
        // already stored EditValue and set Text.
        ValueChanged(this, EventArgs.Empty);
      }

      mActualText = valueText;
      this.UpdateToolTip();
    }

    /// <summary>
    /// Change the value within a transaction.
    /// </summary>
    /// <remarks>
    /// By also notifing the designer that a transaction is ongoing,
    /// it can possibly enable undo, designer dirty flag, etc.
    /// </remarks>
    protected void ChangeValueInTransaction(object value, string valueText)
    {
      // Without a site there is no designer host, so no transaction is made and ValueChanged is
      // not raised.
      if (this.Site == null)
      {
        return;
      }

      IComponentChangeService changeService =
        this.Site.GetService<IComponentChangeService>(true);
      IDesignerHost host = this.Site.GetService<IDesignerHost>(true);

      DesignerTransaction transaction = host.CreateTransaction("Change property value");
      try
      {
        IConnectionBlock block = (IConnectionBlock)ParentNode;
        // Changing notices for the block, its host and its links come before the change, and
        // Changed notices come after. This bracketing lets the designer record the edit as one
        // transaction.
        changeService.OnComponentChanging(block, null);
        changeService.OnComponentChanging(block.ConnectableHost, null);
        ConnectionBlock.SendLinkChangedEvents((IGoNode)ParentNode, changeService);

        this.ChangeValue(value, valueText);

        changeService.OnComponentChanged(block, null, null, null);
        changeService.OnComponentChanged(block.ConnectableHost, null, null, null);
      }
      catch
      {
        // On failure the transaction is cancelled and nulled, so the finally block does not commit
        // it. The exception is then rethrown.
        transaction?.Cancel();
        transaction = null;
        throw;
      }
      finally
      {
        transaction?.Commit();
      }
    }

    /// <summary>
    /// Text visibility modifications
    /// </summary>
    protected void ValidateTextSensitivity()
    {
      if (this.IsSensitiveData)
      {
        // The placeholder is fitted to the maximum width. Passing -1 means there is no line-break
        // position.
        base.Text = ConnectionBlock.GetFittingText(this.SensitiveDataText, Font, mMaximumEditorWidth, -1);
        if (!AutoResizes)
        {
          float width = ConnectionBlock.GetTextWidth(Text, Font);
          // The width is clamped between the minimum and maximum. For example, a placeholder 250
          // wide with limits 30 and 200 gives 200, and one 10 wide gives 30.
          Width = Math.Max(mMinimumEditorWidth, Math.Min(width, mMaximumEditorWidth));
        }
      }
      else
      {
        // Revealed data uses the text and width that SetText or SetWrappedText computed.
        base.Text = this.RevealedText;
        if (!AutoResizes)
        {
          Width = mRevealedTextWidth;
        }
      }
    }

    #region EditGoControl
    /// <summary>
    /// This wraps the label's editor control and defers disposing it while the label's value is
    /// changing.
    /// </summary>
    class EditGoControl : GoControl
    {
      EditLabelBase mLabel;

      public EditGoControl(EditLabelBase label)
      {
        if (label == null)
        {
          throw new ArgumentNullException("label");
        }
        mLabel = label;
      }

      public override void DisposeControl(Control comp, GoView view)
      {
        // see the notes on mLabel.EditValueChanging
        if (!mLabel.EditValueChanging)
        { // ok to proceed as planned
          // This is the normal path, where the control is disposed at once.
          base.DisposeControl(comp, view);
        }
        else
        { // Hold on to this control for now, and don't let
          // code below us be executed while EditValueChanging is still true
          if (mPendingDisposeControls == null)
          {
            mPendingDisposeControls = new ArrayList(4);
          }
          // Each control is queued only once, so it is disposed only once in Paint.
          if (!mPendingDisposeControls.Contains(comp))
          {
            mPendingDisposeControls.Add(comp);
          }
        }
      }

      /// <summary>
      /// The list is created lazily and reset to null after the pending controls are disposed.
      /// </summary>
      ArrayList mPendingDisposeControls;

      /// <summary>
      /// Disposes of the controls whose disposal was held back while the edit value
      /// was changing, then paints as usual.
      /// </summary>
      public override void Paint(Graphics g, GoView view)
      {
        if (mPendingDisposeControls != null)
        {
          // Deferred controls are disposed through the normal base path before this paint.
          for (int i = 0; i < mPendingDisposeControls.Count; ++i)
          {
            // at this point, I'm making sure that we are calling like normal
            // and thus disposing of the control--- albeit later than usual---
            // changed=value, EditorDirty == true, etc.
            base.DisposeControl((Control)mPendingDisposeControls[i], view);
          }
          mPendingDisposeControls = null;
        }
        base.Paint(g, view);
      }
    }
    #endregion

    #region Control auto-width set
    /// <summary>
    /// This lays out text on one line, fitting it between the minimum and maximum editor widths.
    /// </summary>
    void SetText(string text)
    {
      if (AutoResizes)
      {
        // An auto-resizing label shows the text as it is and clears the tooltip.
        this.RevealedText = text;
        ToolTip = string.Empty;
        this.ValidateTextSensitivity();
      }
      else
      {
        float textWidth = ConnectionBlock.GetTextWidth(text, Font);
        // Multi-line text is cut at the first break. The '\n' fallback catches text that has no
        // Environment.NewLine pair.
        int index = text.IndexOf(Environment.NewLine);

        // the std means of identifying a newline characte doesn't work when
        //the text comes from the script editor: check again for a newline.
        if (index == -1) index = text.IndexOf('\n');

        // Multi-line or too-wide text is fitted and the width is capped at the maximum. For
        // example, width 300 with maximum 200 gives 200, and a two-line text 120 wide keeps 120.
        if (index != -1 || textWidth > mMaximumEditorWidth)
        {
          string fittingText = ConnectionBlock.GetFittingText(text, Font,
            mMaximumEditorWidth, index);
          this.RevealedText = fittingText;
          mRevealedTextWidth = textWidth > mMaximumEditorWidth ? mMaximumEditorWidth : textWidth;
        }
        else if (textWidth < mMinimumEditorWidth)
        {
          // Text narrower than the minimum is shown whole, padded to the minimum. For example, a
          // width of 18 becomes 30.
          this.RevealedText = text;
          mRevealedTextWidth = mMinimumEditorWidth;
        }
        else if (textWidth < mMaximumEditorWidth)
        {
          // A width exactly equal to the maximum with no break matches none of the branches, so
          // RevealedText and mRevealedTextWidth keep their previous values.
          this.RevealedText = text;
          mRevealedTextWidth = textWidth;
        }

        // Masking is then applied, so sensitive labels still show the placeholder.
        this.ValidateTextSensitivity();
      }
    }
    #endregion

    /// <summary>
    /// Called when mouse is clicked on label.
    /// </summary>
    /// <param name="evt">Mouse event arguments.</param>
    /// <param name="view">Current view.</param>
    public override bool OnSingleClick(GoInputEventArgs evt, GoView view)
    {
      // The clicked view is remembered for the later callbacks. Editing starts only when allowed,
      // and the base click handling always runs.
      mView = (AutomationDesignerControl)view;
      if (mAllowEdit)
      {
        this.DoEdit(view);
      }
      return base.OnSingleClick(evt, view);
    }

    #region Multiple line control auto-width set
    /// <summary>
    /// This lays out multi-line text that wraps within the maximum editor width and is cut to the
    /// line and character limits.
    /// </summary>
    void SetWrappedText(string text)
    {
      // Treat non-positive widths as "unbounded" and just display the raw text unmodified
      if (mMaximumEditorWidth <= 0)
      {
        // A non-positive maximum width means there is no bound. The raw text is shown with a
        // stored width of 0.
        this.RevealedText = text;

        mRevealedTextWidth = 0;
        base.Text = RevealedText;

        if (!this.AutoResizes)
        {
          this.Width = mRevealedTextWidth;
          this.UpdateWrappedBounds();
        }

        return;
      }

      // We add some restrictions to the text.  We want the text to be limited to
      //  20 lines, 800 characters.  If text is longer, we add a trailing "...".
      this.RevealedText = text;

      string displayText = text ?? string.Empty;

      int cutPos = 0;
      int nNumLines = 1;

      // Each '\r' and '\n' counts as a break, so a "\r\n" ending counts twice and the line limit
      // is reached after about 10 such lines. With single '\n' breaks, the 20th break raises the
      // count to 21 and the text is cut there.
      for (int pos = 0; pos < displayText.Length; pos++)
      {
        if ((displayText[pos] == '\n') ||
            (displayText[pos] == '\r'))
        {
          ++nNumLines;
        }

        if (nNumLines > MAX_VISIBLE_LINES)
        {
          cutPos = pos;
          break;
        }
      }

      // A non-zero cutPos means the line limit triggered. Otherwise a text of 900 characters, for
      // example, is cut to its first 800 plus "...".
      if (cutPos > 0)
      {
        displayText = displayText.Substring(0, cutPos) + "...";
      }
      else if (displayText.Length > MAX_VISIBLE_CHARS)
      {
        displayText = displayText.Substring(0, MAX_VISIBLE_CHARS) + "...";
      }

      if (this.AutoResizes)
      {
        // An auto-resizing label shows the shortened text and clears the tooltip.
        this.ToolTip = string.Empty;
        base.Text = displayText;
      }
      else // Fixed size
      {
        this.Wrapping = true;
        // Assigning the text can change Width, so the width is set to the maximum both before and
        // after.
        this.Width = mMaximumEditorWidth; // Do  this now, since updating wrapbox for text
        mRevealedTextWidth = mMaximumEditorWidth; // will update Width
        base.Text = displayText;
        this.Width = mRevealedTextWidth;

        this.UpdateWrappedBounds();
      }
    }

    /// <summary>
    /// This sets the height of a fixed-size wrapped label from the measured wrapped text.
    /// </summary>
    private void UpdateWrappedBounds()
    {
      if (this.AutoResizes)
      {
        return;
      }

      // Treat a non-positive width as 'unbounded' so do not attempt to wrap text
      if (mMaximumEditorWidth <= 0)
      {
        return;
      }

      // Get the text
      string text = this.Text ?? string.Empty;

      // The width is rounded up to a whole pixel and the height is unbounded, so the measurement
      // gives the full wrapped height.
      Size proposedSize = new Size(
        (int)Math.Ceiling(mMaximumEditorWidth), // Be sure to round to next pixel to avoid alignment issues with truncation
        int.MaxValue);

      TextFormatFlags flags = TextFormatFlags.NoPadding | // No padding around the text
                                TextFormatFlags.TextBoxControl | // Measure the text as a text box would lay it out
                                TextFormatFlags.WordBreak; // Break lines between words

      Size textSize = TextRenderer.MeasureText(text, Font, proposedSize, flags);
      this.Width = mMaximumEditorWidth; // Leave width alone for fixed size widow
      bool checkTail = ContainsLongString(text, 40);
      int outLines = checkTail ? 2 : 1;
      // This reserves one extra font line, or two when the text has a word of 40 or more
      // characters. For example, a measured 45 with a font height of 15 gives 60, or 75 with a
      // long word.
      this.Height = Math.Max(Font.Height, textSize.Height + Font.Height * outLines); // 1 full extra line of text at trailing edges
    }

    private bool ContainsLongString(string text, int threshold)
    {
      if (string.IsNullOrEmpty(text))
      {
        return false;
      }

      // The text is split on spaces, tabs and line breaks into at most threshold + 1 pieces. The
      // final piece holds the rest of the text unsplit.
      return text.Split(new char[] { ' ', '\t', '\r', '\n' }, threshold + 1)
        .Any(segment => segment.Length >= threshold);
    }
    #endregion
  }
}
