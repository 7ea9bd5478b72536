/*
 * A label that edits a typed value through TypeEditorControl, using the type's TypeConverter and
 * an optional UITypeEditor. The constructor turns a string start value into the typed value and
 * builds the first display text from it. BeginEdit initializes the TypeValueEditor with a context
 * for the parent block's host and hooks its events. A value change is reported to OnValueChange
 * with the prefix added to the short text. Leaving the editor releases it and resumes commands
 * through OnLeaveEditor.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Design;
using Northwoods.Go;
using System.ComponentModel;
using RaltaRix.Adapters;
using RaltaRix.Utils.Extensions;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Design;
using RaltaRix.Design;
using RaltaRix.ComponentModel;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;


namespace RaltaRix.Automation.Design.ConnectionBlocks
{
  /// <summary>
  /// Editable label.
  /// </summary>
  public class EditableLabel : EditLabelBase
  {
    /// <summary>
    /// The edited type defaults to string, and every constructor call replaces it.
    /// </summary>
    private Type mTypeToEdit = typeof(string);
    private string mPropertyName;
    private TypeConverter mConverter;
    private UITypeEditor mUITypeEditor;
    /// <summary>
    /// This prefix is prepended to every display text that comes back from the editor.
    /// </summary>
    private string mValuePrefix = string.Empty;

    /// <summary>
    /// </summary>
    /// <param name="typeToEdit">Type of value to edit.</param>
    /// <param name="startValue">Initial value.</param>
    /// <param name="editor">UI type editor to use.</param>
    /// <param name="serviceProvider">for getting editor services, may be null.</param>
    /// <param name="propertyName">This property's name, may be null or empty if not associated with a property,
    /// such as for the BaseParmBlock label.</param>
    /// <exception cref="ArgumentNullException"><paramref name="typeToEdit"/> is a null reference</exception>
    public EditableLabel(Type typeToEdit, object startValue, string propertyName, UITypeEditor editor,
      IServiceProvider serviceProvider)
      : base(serviceProvider)
    {
      if (typeToEdit == null)
      {
        throw new ArgumentNullException("typeToEdit");
      }
      mPropertyName = propertyName;
      mTypeToEdit = typeToEdit;
      EditValue = startValue;
      mUITypeEditor = editor;
      mServiceProvider = serviceProvider;
      // A type with no converter makes construction fail.
      mConverter = Descriptor.GetConverter(typeToEdit);
      if (mConverter == null)
      {
        throw new NullReferenceException("Unable to get Converter for Type: " +
          typeToEdit.FullName);
      }

      // Here base.Text is EditLabelBase.Text, so mActualText and the layout are updated too. This
      // uses the raw start value, before any string conversion below.
      if (mConverter is ExtendedTypeConverter)
      { // display nicer string for old design files when previous string format wasn't "real" yet
        // -- shows nicer text in the design control when initially shown
        base.Text = ((ExtendedTypeConverter)mConverter).ConvertToShortDisplayString(startValue);
      }

      // convert string start values but do actually reset the EditValue to the typed conversion
      if (startValue != null && startValue is string &&
        typeToEdit != startValue.GetType())
      {
        // A string start value for a non-string type is parsed with invariant culture first, for
        // example "12" becomes 12 for int. On failure a warning is traced and current-culture
        // parsing is tried. If that also throws, the exception leaves the constructor.
        try
        {
          startValue = mConverter.ConvertFromInvariantString((string)startValue);
        }
        catch (Exception exOuter)
        {
          Diagnostic.TraceWarning(TraceCategory.SERIALIZATION,
            string.Format("Formatting problem likely due to older design file format: {0}",
            exOuter.Message));
          startValue = mConverter.ConvertFromString((string)startValue);
        }
      }
      if (!(mConverter is ExtendedTypeConverter))
      {
        // get nicer text either because wasn't associated with ExtendedTypeConverter
        // or, was not a string yet (still shows appropriate text for multi-line values)
        try
        {
          // For other converters, the display text comes from the converted value, with a context
          // that has no host.
          ITypeDescriptorContext context = new ConnectableTypeDescriptorContext(null,
            propertyName, ServiceProvider);
          base.Text = mConverter.ConvertToString(context, startValue);
        }
        catch (NotSupportedException)
        {
          // If the converter cannot turn the value into a string, the label shows empty text.
          base.Text = string.Empty;
        }
      }

      // need to set EditValue again since types may have been converted appropriately
      EditValue = startValue;
    }

    /// <summary>
    /// Gets the service provider.
    /// </summary>
    /// <value>The service provider.</value>
    public IServiceProvider ServiceProvider
    {
      get { return mServiceProvider; }
    }

    /// <summary>
    /// Gets the type of control to use to edit the EditValue.
    /// </summary>
    /// <value>The type of the edit control.</value>
    public override Type EditControlType
    {
      get { return typeof(TypeEditorControl); }
    }
    /// <summary>
    /// Gets or sets the type to edit.
    /// </summary>
    /// <remarks>setting this property to a different Type from the current value effectively nullifies
    /// the EditValue.</remarks>
    /// <value>The type to edit.</value>
    public Type TypeToEdit
    {
      get { return mTypeToEdit; }
      set
      {
        // Changing the type drops the value and shows "NULL". Assigning the same type does
        // nothing.
        if (mTypeToEdit != value)
        {
          mTypeToEdit = value;
          EditValue = null;
          Text = "NULL";
        }
      }
    }

    /// <summary>
    /// Gets the name of the property that this edit label is associated
    /// with. May be null if not associated with connection block property
    /// editor, such as the BaseParamBlock label that shows the name of
    /// the underlying property.
    /// </summary>
    /// <value>The name of the property.</value>
    public string PropertyName
    {
      get { return mPropertyName; }
    }

    private void Editor_ValueChanged(object sender, EventArgs e)
    {
      TypeValueEditor editorLocal = (TypeValueEditor)sender;
      // The reported text is the prefix plus the editor's short text. Focus then goes back to the
      // view stored by OnSingleClick or DoEdit.
      OnValueChange(editorLocal.Value, mValuePrefix + editorLocal.ShortTextValue);
      mView.Focus();
    }

    private void Editor_LeaveEditor(object sender, EventArgs e)
    {
      // The editor may already be released by OnValueChange. The view's edit control is cleared
      // anyway, and then commands resume.
      if (mEditor != null)
      {
        mEditor.EditedObject = null;
        mEditor = null;
      }
      mView.EditControl = null;
      OnLeaveEditor();
    }

    /// <summary>
    /// Method called when a value for edit manipulations is begun.
    /// </summary>
    /// <param name="editor">Manipulation interface for object.</param>
    [SuppressMessage("Microsoft.Performance", "CA1808")]
    protected override void BeginEdit(Control editor)
    {
      // The control comes from TypeEditorControl, and any other control type is rejected.
      TypeValueEditor editorLocal = editor as TypeValueEditor;

      if (editorLocal == null)
      {
        throw new ArgumentException("Editor must be a TypeValueEditor.");
      }

      editorLocal.SetSensitive(IsSensitiveData);

      // Get the connectable host of the block via the parent connection block
      IConnectableHost connectableHost = null;
      // Labels whose parent is not a connection block get a context with a null host.
      if (ParentNode is IConnectionBlock)
      {
        connectableHost = ((IConnectionBlock)ParentNode).ConnectableHost;
      }

      ConnectableTypeDescriptorContext context = new ConnectableTypeDescriptorContext(
        connectableHost, mPropertyName, mServiceProvider);

      editorLocal.Initialize(mTypeToEdit, EditValue, mPropertyName,
        context, mServiceProvider, mUITypeEditor);
      // Multi-line text is turned on only when there is no UITypeEditor.
      if (mUITypeEditor == null)
      { // False if type editor will be using a data chooser
        // of its own, and we should display multiline text
        editorLocal.MultiLineText = true;
      }
      else
      {
        editorLocal.MultiLineText = false;
      }

      // Both handlers are attached on every BeginEdit, to the control that DoEdit just created.
      editorLocal.ValueChanged += new EventHandler(Editor_ValueChanged);
      editorLocal.LeaveEditor += new EventHandler(Editor_LeaveEditor);
      editorLocal.Focus();
    }

    /// <summary>
    /// Update the tooltip.
    /// </summary>
    public override void UpdateToolTip()
    {
      ICustomTooltipProvider customTooltipProvider =
        this.EditValue as ICustomTooltipProvider;

      if (customTooltipProvider != null)
      {
        // A value that provides its own tooltip takes priority over the text.
        this.ToolTip = customTooltipProvider.GetCustomTooltip();
        return;
      }

      // In the displayed text "&" characters indicate keyboard mnemonic characters,
      // so in the tooltip we need to escape them
      this.ToolTip = mActualText.Replace("&", "&&");
    }

    /// <summary>
    /// Adds the a prefix to the value in the view and, optionally, to the EditValue when setting.
    /// </summary>
    /// <param name="prefix">The prefix.</param>
    /// <param name="apply">if true the prefix is added to the EditValue as well; otherwise, false.</param>
    public void AddValuePrefix(string prefix, bool apply)
    {
      // The prefix is always kept for later editor values. When apply is set, it is also prepended
      // to the current displayed text, for example "$" and "5" give "$5".
      mValuePrefix = prefix;
      if (apply)
      {
        Text = mValuePrefix + Text;
      }
    }
  }
}
