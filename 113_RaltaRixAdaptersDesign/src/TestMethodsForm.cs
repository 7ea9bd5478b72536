/*
 * Builds a reflection-driven test window for one component. InitializeTarget lists the component's
 * public instance events, methods and property accessors, hooks each event so that firings are
 * logged in the events list, and wraps each callable member in a MethodReflector. Selecting an
 * entry hands its MethodReflector to the property grid, which uses ICustomTypeDescriptor to show
 * one editable row per parameter plus a read-only return value row. The Invoke button collects the
 * edited values, calls the member by reflection, stores the result and out values back into the
 * rows and refreshes the grid. Hooked handlers are recorded so they can be removed when the form
 * re-initialises or is disposed.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design.UserControls;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

#endregion

namespace RaltaRix.Adapters.Design
{
  public class TestMethodsForm : Form
  {
    /// <summary>
    /// Reads the icon through IconHelper on each access; the constructor that takes a component
    /// assigns it to the form.
    /// </summary>
    private static Icon ApplicationMainFormIcon { get { return IconHelper.GetApplicationMainFormIcon(); } }

    /// <summary>
    /// Category and display name shared by the return value row; ContainsOnlyReturnValue and the
    /// focus handler compare against it to tell the return row apart from parameter rows.
    /// </summary>
    private const string RETURN_CATEGORY = "Return Value";

    /// <summary>
    /// Hides a member when its MemberVisibilityAttribute level is Never or when it carries
    /// ObsoleteAttribute. Both lookups pass true for inherit, so attributes declared on base
    /// members count too. Any other visibility level leaves the member shown.
    /// </summary>
    private bool shouldHideFromTester(MemberInfo member)
    {
      MemberVisibilityAttribute memberVisibility = Attribute.GetCustomAttribute(member, typeof(MemberVisibilityAttribute), true) as MemberVisibilityAttribute;
      if (memberVisibility != null)
      {
        if (memberVisibility.Level == MemberVisibilityLevel.Never)
          return true;
      }

      ObsoleteAttribute obsoleteAttribute = Attribute.GetCustomAttribute(member, typeof(ObsoleteAttribute), true) as ObsoleteAttribute;
      if (obsoleteAttribute != null)
      {
        return true;
      }

      return false;
    }


    /// <summary>
    /// The object under test; kept so that toggling Show Inherited can rebuild the lists for the
    /// same target.
    /// </summary>
    private IComponent mComponent;
    /// <summary>
    /// Holds one wrapper per entry in lbxMethods; the list box index is used directly as an index
    /// here, so both must hold the same members in the same order.
    /// </summary>
    private List<MethodReflector> mMethods;
    /// <summary>
    /// Each entry records the target, the event and the exact delegate attached, because
    /// RemoveEventHandler needs that same delegate instance to detach.
    /// </summary>
    private List<Tuple<object, EventInfo, Delegate>> mEventHandlers = new List<Tuple<object, EventInfo, Delegate>>();

    /// <summary>
    /// Detaches every recorded handler and empties the record. An exception from a single removal
    /// is swallowed, so one failure does not stop the remaining handlers from being removed.
    /// </summary>
    private void RemoveEventHandlers()
    {
      foreach (Tuple<object, EventInfo, Delegate> entry in mEventHandlers)
      {
        try { entry.Item2.RemoveEventHandler(entry.Item1, entry.Item3); }
        catch (Exception) { }
      }
      mEventHandlers.Clear();
    }

    private IContainer components;
    private ListBox lbxMethods;
    private CheckBox chkShowInherited;
    private GroupBox gbxMethods;
    private SplitContainer scSplitContainer;
    private SplitContainer splitContainer1;
    private GroupBox gbxParameters;
    private TestMethodsPropertyGrid pgrParameters;
    private Panel pnlInvokeButtonPadding;
    private Button btnInvoke;
    private GroupBox gbxEvents;
    private ListBox lbxEvents;

    /// <summary>
    /// mMethods is only created by the constructor that takes a component, so InitializeTarget
    /// needs that constructor to have run.
    /// </summary>
    public TestMethodsForm()
    {
      InitializeComponent();
      // Hooks focus loss on the grid so that leaving it moves focus either to the first parameter
      // row or off the grid; see pgrParameters_LostFocus.
      pgrParameters.LostFocus += new EventHandler(pgrParameters_LostFocus);

    }
    /// <summary>
    /// Initializes a new instance of the <see cref="T:TestMethodsForm"/> class.
    /// </summary>
    public TestMethodsForm(IComponent component)
      : this()
    {
      // Created before InitializeTarget, which clears it and fills it.
      this.mMethods = new List<MethodReflector>();
      InitializeTarget(component);

      this.Icon = TestMethodsForm.ApplicationMainFormIcon;
    }


    /// <summary>
    /// Rebuilds the form for a component. It drops the old handlers and list contents, then
    /// reflects over public instance members, including inherited members only when Show Inherited
    /// is checked. It ends with no selection and Invoke disabled.
    /// </summary>
    public void InitializeTarget(IComponent component)
    {
      const string METHOD_NAME = "TestMethodsForm.InitializeTarget";

      // Old handlers are detached before mComponent is replaced, so the previous target no longer
      // writes into the events list.
      RemoveEventHandlers();
      this.mComponent = component;
      lbxEvents.Items.Clear();

      this.mMethods.Clear();
      lbxMethods.Items.Clear();
      this.pgrParameters.SelectedObject = null;

      // component is dereferenced here, so a null component throws.
      Type type = component.GetType();
      TraceInitialize(component, type, METHOD_NAME);
      
      BindingFlags bind = BindingFlags.Public | BindingFlags.Instance;
      // DeclaredOnly limits reflection to members declared on the concrete type itself.
      if (!chkShowInherited.Checked)
        bind |= BindingFlags.DeclaredOnly;
          
      foreach (EventInfo evt in type.GetEvents(bind))
      {
        if(shouldHideFromTester(evt) || evt.IsSpecialName)
          continue;
              
        // Copied into a local so that each lambda captures the name of its own event.
        string eventName = evt.Name;
        // First tries a plain EventHandler; AddEventHandler throws when the delegate type does not
        // match the event, and the inner catch then retries with
        // EventHandler<CutCopyPasteEventArgs>. An event with any other delegate type reaches the
        // outer catch and only produces a message box.
        try
        {
          try
          {
            EventHandler added = (sender, args) => OnEventOccurred(eventName);
            evt.AddEventHandler(component, added);
            mEventHandlers.Add(Tuple.Create((object)component, evt, (Delegate)added));
          }
          catch (Exception)
          {
            EventHandler<CutCopyPasteEventArgs> added = (sender, args) => OnEventOccurred(eventName);
            evt.AddEventHandler(component, added);
            mEventHandlers.Add(Tuple.Create((object)component, evt, (Delegate)added));
          }
        }
        catch (Exception)
        {
          MessageBox.Show("Unable to add event handler for " + eventName);
        }
      }

      // Special-name methods, which include property accessors and event add/remove methods, are
      // skipped here; property accessors are added in the next loop instead.
      foreach (MethodInfo method in type.GetMethods(bind))
      { 
        if(shouldHideFromTester(method) || method.IsSpecialName)
          continue;

        MethodReflector reflector = new MethodReflector(component, method);
        lbxMethods.Items.Add(reflector.Name);
        this.mMethods.Add(reflector);
      }

      // Each property contributes up to two entries, one for its public getter and one for its
      // public setter. Each is wrapped like an ordinary method, so a setter shows its value as a
      // single parameter.
      foreach (PropertyInfo property in type.GetProperties(bind))
      {
        if(shouldHideFromTester(property) || property.IsSpecialName)
          continue;

        if (property.GetGetMethod() != null)
        {
          MethodReflector reflector = new MethodReflector(component, property.GetGetMethod());
          lbxMethods.Items.Add(reflector.Name);
          this.mMethods.Add(reflector);
        }

        if (property.GetSetMethod() != null)
        {
          MethodReflector reflector = new MethodReflector(component, property.GetSetMethod());
          lbxMethods.Items.Add(reflector.Name);
          this.mMethods.Add(reflector);
        }
      }
      // lbxMethods keeps itself sorted because Sorted is set, so mMethods is sorted by name below
      // to keep its order matching the list box indices.
      this.lbxMethods.SelectedIndex = -1;      
      //re-sort list.
      this.mMethods.Sort(this.CompareMethods);
      // Invoke stays disabled until a member is selected.
      btnInvoke.Enabled = false;
    }

    /// <summary>
    /// Handlers may fire on any thread, so the text is posted through BeginInvoke on the list box.
    /// An event that fires before the list box handle exists is dropped.
    /// </summary>
    private void OnEventOccurred(string eventName)
    {
      if (this.lbxEvents.IsHandleCreated)
      {
        this.lbxEvents.BeginInvoke(new System.Windows.Forms.MethodInvoker(()=> this.lbxEvents.Items.Add("Event " + eventName + " occurred")));
      }
    }

    /// <summary>
    /// Invokes the selected member with the values typed into the grid. Any exception is traced,
    /// published and shown with its message, stack trace and inner exception. In both outcomes the
    /// grid is refreshed so the return value and out parameters become visible.
    /// </summary>
    private void btnInvoke_Click(object sender, EventArgs e)
    {
      const string METHOD_NAME = "TestMethodsForm.btnInvoke_Click";

      if (this.lbxMethods.SelectedIndex > -1)
      {
        // Relies on mMethods and lbxMethods sharing the same order.
        MethodReflector method = this.mMethods[this.lbxMethods.SelectedIndex];

        TraceInvoke(method, METHOD_NAME);

        try
        {
          // Invoke writes the result into the return row, which TraceResult then reads.
          method.Invoke();
          TraceResult(method, METHOD_NAME);
        }
        catch (Exception exc)
        {
          if (method != null)
            Diagnostic.TraceError(TraceCategory.ADAPTERS, METHOD_NAME + ": Error invoking " + method.Name);

          Diagnostic.PublishException(TraceCategory.ADAPTERS, exc);

          string message = string.Format("Message:\n{0}Stack Trace:\n{1} {2}",
                                    exc.Message, exc.StackTrace,
                                      (exc.InnerException != null ? "\r\n\r\nInnerException:\r\n" + exc.InnerException.ToString() : ""));

          MessageBox.Show(this, message, "Exception");
        }
        this.pgrParameters.Refresh();
      }
    }

    /// <summary>
    /// When the grid loses focus with a row selected, expands the first category under the root. If
    /// that category's first row is not the return value, the row is selected and a Tab is sent;
    /// otherwise focus moves to the next control of the form's parent, when there is a parent.
    /// </summary>
    private void pgrParameters_LostFocus(object sender, EventArgs e)
    {
      if (this.pgrParameters.SelectedGridItem != null)
      {
        GridItem child = this.pgrParameters.SelectedGridItem;
        GridItem parent = this.pgrParameters.GetRootItem(child);

        if (parent.GridItems == null)
          return;

        if (!parent.GridItems[0].Expanded)
          parent.GridItems[0].Expanded = true;

        if (parent.GridItems[0].GridItems[0]?.PropertyDescriptor?.Category != RETURN_CATEGORY)
        {
          parent.GridItems[0].GridItems[0].Select();
          SendKeys.Send("{Tab}");
        }
        else
        {
          if (this.Parent != null)
            this.Parent.SelectNextControl(this, true, true, true, true);
        }
      }
    }

    /// <summary>
    /// Shows the selected wrapper in the grid and enables Invoke; the grid keeps its tab stop only
    /// when there is a parameter to edit. Clearing the selection also clears the grid and disables
    /// Invoke.
    /// </summary>
    private void lbxMethods_SelectedIndexChanged(object sender, EventArgs e)
    {
      if (this.lbxMethods.SelectedIndex > -1)
      {
        pgrParameters.SelectedObject = mMethods[this.lbxMethods.SelectedIndex];
        pgrParameters.TabStop = !this.ContainsOnlyReturnValue();
        btnInvoke.Enabled = true;
      }
      else
      {
        this.pgrParameters.SelectedObject = null;
        btnInvoke.Enabled = false;
      }
    }

    /// <summary>
    /// Returns true if we are only showing the 'Return Value' parameter property
    /// on our property grid.  In this circumstance it makes sense to allow focus to be shifted completely off
    /// of the grid - since we need no input from the user.
    /// </summary>
    private bool ContainsOnlyReturnValue()
    {
      // A missing selection, or one that is not a MethodReflector, counts as return-only.
      MethodReflector parameterReflector = pgrParameters.SelectedObject as MethodReflector;
      if (parameterReflector == null)
        return true;

      PropertyDescriptorCollection coll = parameterReflector.GetProperties();
      if (coll == null)
        return true;

      // Example: a parameterless method yields one descriptor, the return row, so this returns
      // true; a setter with one value parameter yields two descriptors and returns false.
      if (coll.Count == 1 && coll[0].Category == RETURN_CATEGORY)
        return true;

      return false;
    }

    /// <summary>
    /// Rebuilds everything for the same component with the new binding flags; the selection and any
    /// typed values are lost.
    /// </summary>
    private void chkShowInherited_CheckedChanged(object sender, EventArgs e)
    {
      InitializeTarget(mComponent);
    }

    /// <summary>
    /// Uses string.CompareTo, which is a culture-sensitive comparison.
    /// </summary>
    private int CompareMethods(MethodReflector x, MethodReflector y)
    {
      return x.Name.CompareTo(y.Name);
    }

    #region Reflector Classes

    /// <summary>
    /// Presents one method as an object the property grid can show. mProps holds one descriptor per
    /// parameter, followed by the return value descriptor in the final slot, and the grid reads
    /// them through ICustomTypeDescriptor.
    /// </summary>
    protected class MethodReflector : ICustomTypeDescriptor
    {
      private object mComponent;
      private MethodInfo mInfo;
      private PropertyDescriptor[] mProps;
      private ReturnValuePropertyDescriptor mReturnValue;
      private string mMemberDisplayName;

      /// <summary>
      /// Computes the display name on first use and caches it, falling back to the reflected member
      /// name when the helper returns null or empty.
      /// </summary>
      public string Name { get { 
        if (mMemberDisplayName == null)
        {
          string n = RaltaRix.Utils.HierarchyHelper.GetMemberDisplayName(mInfo);
          mMemberDisplayName = string.IsNullOrEmpty(n) ? mInfo.Name : n;
        }
        return mMemberDisplayName;
      } }
     

      /// <summary>
      /// For a method (int a, string b), pInfos.Length is 2, so mProps gets 3 slots: 0 and 1 for a
      /// and b, and 2 for the return value.
      /// </summary>
      public MethodReflector(object component, MethodInfo info)
      {
        mComponent = component;
        mInfo = info;

        ParameterInfo[] pInfos = mInfo.GetParameters();
        mProps = new PropertyDescriptor[pInfos.Length + 1];

        for (int i = 0; i < pInfos.Length; i++)
        {
          ParameterReflector reflector = new ParameterReflector(pInfos[i]);

          // Each ParameterReflector's own "Value" property is used as the base descriptor. Its
          // attributes are copied, while the wrapper overrides the type, category and display
          // name.
          PropertyDescriptorCollection props = TypeDescriptor.GetProperties(reflector);
          foreach (PropertyDescriptor p in props)
          {
            if (p.Name != "Value")
              continue;
            { 
              mProps[i] = new ParameterPropertyDescriptor(reflector, p);
              break;
            }
          }
        }

        // Built even for void methods, whose return type is then System.Void.
        ReturnValueReflector returnValue = new ReturnValueReflector(info.ReturnType);
        foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(returnValue))
        {
          if (p.Name != "Value")
            continue;
          {
            mReturnValue = new ReturnValuePropertyDescriptor(returnValue, p);
            mProps[mProps.Length - 1] = mReturnValue;
            break;
          }
        }
      }

      /// <summary>
      /// Builds the argument array from the parameter rows, calls the method on the stored
      /// component, then stores the result in the return row. Any slot that is not a parameter
      /// descriptor passes null.
      /// </summary>
      public void Invoke()
      {
        object[] parameters = new object[mProps.Length - 1];

        for (int i = 0; i < mProps.Length - 1; i++)
        {
          if (mProps[i] is ParameterPropertyDescriptor)
          {
            ParameterReflector reflector = ((ParameterPropertyDescriptor)mProps[i]).ParameterReflector;
            parameters[i] = reflector.Value;
          }
        }

        // Out arguments are written by reflection into the parameters array, which is why that
        // array is read again after the call.
        mReturnValue.ReturnValueReflector.SetValue(mInfo.Invoke(mComponent, parameters));

        // Only out parameters have their values copied back to the grid rows.
        for (int i = 0; i < mProps.Length - 1; i++)
        {
          if (mProps[i] is ParameterPropertyDescriptor && ((ParameterPropertyDescriptor)mProps[i]).ParameterReflector.ParameterInfo.IsOut)
          {
            ((ParameterPropertyDescriptor)mProps[i]).ParameterReflector.Value = parameters[i];
          }
        }
      }

      #region ICustomTypeDescriptor Members

      public TypeConverter GetConverter()
      {
        return TypeDescriptor.GetConverter(this, true);
      }

      public EventDescriptorCollection GetEvents(Attribute[] attributes)
      {
        return TypeDescriptor.GetEvents(this, attributes, true);
      }

      public EventDescriptorCollection GetEvents()
      {
        return TypeDescriptor.GetEvents(this, true);
      }

      public string GetComponentName()
      {
        return TypeDescriptor.GetComponentName(this, true);
      }

      /// <summary>
      /// Parameter rows report their ParameterReflector as owner, so the grid hands that object to
      /// GetValue and SetValue. All other rows, including the return value, are owned by the
      /// MethodReflector.
      /// </summary>
      public object GetPropertyOwner(PropertyDescriptor pd)
      {
        if (pd is ParameterPropertyDescriptor)
          return ((ParameterPropertyDescriptor)pd).ParameterReflector;

        return this;
      }

      public AttributeCollection GetAttributes()
      {
        return TypeDescriptor.GetAttributes(this, true);
      }

      /// <summary>
      /// The attribute filter is ignored; every call wraps the same descriptor array, with
      /// parameters and return value together.
      /// </summary>
      public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
      {
        return new PropertyDescriptorCollection(mProps);
      }

      public PropertyDescriptorCollection GetProperties()
      {
        return new PropertyDescriptorCollection(mProps);
      }

      public object GetEditor(Type editorBaseType)
      {
        return TypeDescriptor.GetEditor(this, editorBaseType, true);
      }

      public PropertyDescriptor GetDefaultProperty()
      {
        return TypeDescriptor.GetDefaultProperty(this, true);
      }

      public EventDescriptor GetDefaultEvent()
      {
        return TypeDescriptor.GetDefaultEvent(this, true);
      }

      public string GetClassName()
      {
        return TypeDescriptor.GetClassName(this, true);
      }

      #endregion
    }

    /// <summary>
    /// Holds the declared return type, set at construction, and the last returned value, set after
    /// each Invoke.
    /// </summary>
    protected class ReturnValueReflector
    {
      private object mValue;
      public object Value { get { return mValue; } }

      private Type mReturnType;
      public Type ReturnType { get { return mReturnType; } }

      public void SetValue(object value)
      {
        this.mValue = value;
      }

      public ReturnValueReflector(Type returnType)
      {
        mReturnType = returnType;
      }
    }

    /// <summary>
    /// Read-only grid row for the return value, listed under the Return Value category and name and
    /// typed with the declared return type.
    /// </summary>
    protected class ReturnValuePropertyDescriptor : PropertyDescriptor
    {
      private ReturnValueReflector mReflector;
      public ReturnValuePropertyDescriptor(ReturnValueReflector reflector, PropertyDescriptor property)
        : base(property)
      {
        mReflector = reflector;
      }

      public override string Category { get { return RETURN_CATEGORY; } }
      public override string Description { get { return null; } }
      public ReturnValueReflector ReturnValueReflector { get { return mReflector; } }

      public override string DisplayName { get { return RETURN_CATEGORY; } }

      public override Type PropertyType
      {
        get
        {
          return mReflector.ReturnType;
        }
      }
      public override bool CanResetValue(object component) { return false; }

      public override Type ComponentType
      {
        get
        {
          return typeof(MethodReflector);
        }
      }

      /// <summary>
      /// The component argument is ignored; the value always comes from the bound reflector.
      /// </summary>
      public override object GetValue(object component)
      {
        return mReflector.Value;
      }
      /// <summary>
      /// Writes are ignored because the row is read-only.
      /// </summary>
      public override void SetValue(object component, object value)
      {
      }

      public override bool IsReadOnly { get { return true; } }
      public override void ResetValue(object component) { mReflector = null; }

      public override bool ShouldSerializeValue(object component) { return false; }
    }

    /// <summary>
    /// Stores one argument value for a parameter; the grid edits it and MethodReflector.Invoke
    /// reads it.
    /// </summary>
    protected class ParameterReflector
    {
      private ParameterInfo mInfo;

      private object mValue;
      public object Value
      {
        get { return mValue; }
        set { mValue = value; }
      }

      public ParameterInfo ParameterInfo { get { return mInfo; } }

      public ParameterReflector(ParameterInfo info)
      {
        mInfo = info;
      }
    }

    /// <summary>
    /// Editable grid row for one parameter, named after that parameter and placed under the
    /// Parameters category.
    /// </summary>
    protected class ParameterPropertyDescriptor : PropertyDescriptor
    {
      private ParameterReflector mReflector;
      public ParameterPropertyDescriptor(ParameterReflector reflector, PropertyDescriptor property)
        : base(property)
      {
        mReflector = reflector;
      }

      public override string Category { get { return "Parameters"; } }

      public override string Description { get { return null; } }

      public ParameterReflector ParameterReflector { get { return mReflector; } }

      public override string DisplayName { get { return mReflector.ParameterInfo.Name; } }

      /// <summary>
      /// For a by-ref parameter that is not out, shows the element type so it can be edited as a
      /// plain value. For example, ref int shows as Int32, while out int keeps the by-ref type
      /// Int32&amp;.
      /// </summary>
      public override Type PropertyType
      {
        get
        {
          Type type = mReflector.ParameterInfo.ParameterType;
          if (type.IsByRef && !mReflector.ParameterInfo.Attributes.HasFlag(ParameterAttributes.Out))
            type = type.GetElementType();
          return type;
        }
      }
      public override bool CanResetValue(object component) { return false; }

      public override Type ComponentType
      {
        get
        {
          return typeof(MethodReflector);
        }
      }

      public override object GetValue(object component)
      {
        return mReflector.Value;
      }

      /// <summary>
      /// Stores the edited value on the reflector; the component argument is ignored.
      /// </summary>
      public override void SetValue(object component, object value)
      {
        mReflector.Value = value;
      }

      public override bool IsReadOnly { get { return false; } }

      public override void ResetValue(object component) { mReflector = null; }

      public override bool ShouldSerializeValue(object component) { return false; }

    }

    #endregion

    #region Tracing

    /// <summary>
    /// Logs the target's type and, for an IControl or ITarget, its name or object id. Errors during
    /// logging are published instead of thrown.
    /// </summary>
    private void TraceInitialize(IComponent component, Type type, string METHOD_NAME)
    {
      try
      {
        Diagnostic.TraceInfo(TraceCategory.ADAPTERS, METHOD_NAME + ": Type is " + type.FullName);
        if (component is IControl)
        {
          Diagnostic.TraceInfo(TraceCategory.ADAPTERS, METHOD_NAME + ": Testing Control: " + ((IControl)component).Name);
        }
        else if (component is ITarget)
        {
          Diagnostic.TraceInfo(TraceCategory.ADAPTERS, METHOD_NAME + ": Testing Target: " + ((ITarget)component).ObjectId);
        }
      }
      catch (Exception exc)
      {
        Diagnostic.PublishException(TraceCategory.ADAPTERS, exc);
      }
    }

    /// <summary>
    /// Logs the call with each parameter as type, name and current value, for example "Invoking
    /// Foo(Int32 count=3)", or with empty parentheses when there are no parameter rows.
    /// </summary>
    private void TraceInvoke(MethodReflector reflector, string METHOD_NAME)
    {
      try
      {
        List<string> parameterList = new List<string>();

        PropertyDescriptorCollection properties = reflector.GetProperties();
        foreach (PropertyDescriptor prop in properties)
        {
          ParameterPropertyDescriptor parameterProp = prop as ParameterPropertyDescriptor;

          if (parameterProp != null)
          {
            string type = parameterProp.PropertyType.Name;
            
            string name = parameterProp.DisplayName;
            object value = parameterProp.ParameterReflector.Value;

            parameterList.Add($"{type} {name}={value}");
          }
        }

        if (parameterList.Count > 0)
        {
          string parameterString = string.Join(", ", parameterList.ToArray());
          Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{METHOD_NAME}: Invoking {reflector.Name}({parameterString})");
        }
        else
          Diagnostic.TraceInfo(TraceCategory.ADAPTERS, METHOD_NAME + ": Invoking " + reflector.Name + "()");
      }
      catch (Exception exc)
      {
        Diagnostic.PublishException(TraceCategory.ADAPTERS, exc);
      }
    }

    /// <summary>
    /// Logs only completion for void methods, detected by the return type name, and otherwise logs
    /// the return type name and the value.
    /// </summary>
    private void TraceResult(MethodReflector reflector, string METHOD_NAME)
    {
      try
      {
        PropertyDescriptorCollection properties = reflector.GetProperties();
        foreach (PropertyDescriptor prop in properties)
        {
          if (prop is ReturnValuePropertyDescriptor)
          {
            Type type = ((ReturnValuePropertyDescriptor)prop).ReturnValueReflector.ReturnType;
            object value = ((ReturnValuePropertyDescriptor)prop).ReturnValueReflector.Value;

            if (type.Name.Equals("Void", StringComparison.OrdinalIgnoreCase))
              Diagnostic.TraceInfo(TraceCategory.ADAPTERS, METHOD_NAME + ": Invoke completed");
            else
              Diagnostic.TraceInfo(TraceCategory.ADAPTERS, $"{METHOD_NAME}: Invoke returned {type.Name}: {value}");
          }
        }
      }
      catch (Exception exc)
      {
        Diagnostic.PublishException(TraceCategory.ADAPTERS, exc);
      }
    }

    #endregion

    #region Windows Form Designer generated code

    /// <summary>
    /// Detaches the hooked event handlers on disposal, so the target no longer holds delegates into
    /// this form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
        RemoveEventHandlers();
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.lbxMethods = new ListBox();
      this.chkShowInherited = new CheckBox();
      this.gbxMethods = new GroupBox();
      this.scSplitContainer = new SplitContainer();
      this.splitContainer1 = new SplitContainer();
      this.gbxParameters = new GroupBox();
      this.pgrParameters = new TestMethodsPropertyGrid();
      this.pnlInvokeButtonPadding = new Panel();
      this.btnInvoke = new Button();
      this.gbxEvents = new GroupBox();
      this.lbxEvents = new ListBox();
      this.gbxMethods.SuspendLayout();
      this.scSplitContainer.Panel1.SuspendLayout();
      this.scSplitContainer.Panel2.SuspendLayout();
      this.scSplitContainer.SuspendLayout();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.gbxParameters.SuspendLayout();
      this.gbxEvents.SuspendLayout();
      this.SuspendLayout();
      // 
      // lbxMethods
      // 
      this.lbxMethods.DisplayMember = "Name";
      this.lbxMethods.Dock = DockStyle.Fill;
      this.lbxMethods.FormattingEnabled = true;
      this.lbxMethods.Location = new Point(8, 21);
      this.lbxMethods.Name = "lbxMethods";
      this.lbxMethods.Size = new Size(174, 342);
      this.lbxMethods.Sorted = true;
      this.lbxMethods.TabIndex = 7;
      this.lbxMethods.SelectedIndexChanged += new EventHandler(this.lbxMethods_SelectedIndexChanged);
      // 
      // chkShowInherited
      // 
      this.chkShowInherited.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.chkShowInherited.AutoSize = true;
      this.chkShowInherited.CheckAlign = ContentAlignment.MiddleRight;
      this.chkShowInherited.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
      this.chkShowInherited.Location = new Point(85, -1);
      this.chkShowInherited.Name = "chkShowInherited";
      this.chkShowInherited.Size = new Size(97, 17);
      this.chkShowInherited.TabIndex = 10;
      this.chkShowInherited.Text = "Show Inherited";
      this.chkShowInherited.UseVisualStyleBackColor = true;
      this.chkShowInherited.CheckedChanged += new EventHandler(this.chkShowInherited_CheckedChanged);
      // 
      // gbxMethods
      // 
      this.gbxMethods.Controls.Add(this.lbxMethods);
      this.gbxMethods.Controls.Add(this.chkShowInherited);
      this.gbxMethods.Dock = DockStyle.Fill;
      this.gbxMethods.Location = new Point(0, 0);
      this.gbxMethods.Name = "gbxMethods";
      this.gbxMethods.Padding = new Padding(8);
      this.gbxMethods.Size = new Size(190, 375);
      this.gbxMethods.TabIndex = 11;
      this.gbxMethods.TabStop = false;
      this.gbxMethods.Text = "Methods";
      // 
      // scSplitContainer
      // 
      this.scSplitContainer.Dock = DockStyle.Fill;
      this.scSplitContainer.Location = new Point(8, 8);
      this.scSplitContainer.Name = "scSplitContainer";
      this.scSplitContainer.Panel1.Controls.Add(this.gbxMethods);
      this.scSplitContainer.Panel1MinSize = 160;
      this.scSplitContainer.Panel2.Controls.Add(this.splitContainer1);
      this.scSplitContainer.Panel2MinSize = 100;
      this.scSplitContainer.Size = new Size(553, 375);
      this.scSplitContainer.SplitterDistance = 190;
      this.scSplitContainer.TabIndex = 14;
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = DockStyle.Fill;
      this.splitContainer1.Location = new Point(0, 0);
      this.splitContainer1.Name = "splitContainer1";
      this.splitContainer1.Orientation = Orientation.Horizontal;
      this.splitContainer1.Panel1.Controls.Add(this.gbxParameters);
      this.splitContainer1.Panel2.Controls.Add(this.gbxEvents);
      this.splitContainer1.Size = new Size(359, 375);
      this.splitContainer1.SplitterDistance = 300;
      this.splitContainer1.TabIndex = 0;
      // 
      // gbxParameters
      // 
      this.gbxParameters.Controls.Add(this.pgrParameters);
      this.gbxParameters.Controls.Add(this.pnlInvokeButtonPadding);
      this.gbxParameters.Controls.Add(this.btnInvoke);
      this.gbxParameters.Dock = DockStyle.Fill;
      this.gbxParameters.Location = new Point(0, 0);
      this.gbxParameters.Name = "gbxParameters";
      this.gbxParameters.Padding = new Padding(8);
      this.gbxParameters.Size = new Size(359, 300);
      this.gbxParameters.TabIndex = 13;
      this.gbxParameters.TabStop = false;
      this.gbxParameters.Text = "Parameters";
      // 
      // pgrParameters
      // 
      this.pgrParameters.Dock = DockStyle.Fill;
      this.pgrParameters.HelpVisible = false;
      this.pgrParameters.Location = new Point(8, 21);
      this.pgrParameters.Name = "pgrParameters";
      this.pgrParameters.Size = new Size(343, 240);
      this.pgrParameters.TabIndex = 8;
      this.pgrParameters.ToolbarVisible = false;
      // 
      // pnlInvokeButtonPadding
      // 
      this.pnlInvokeButtonPadding.Dock = DockStyle.Bottom;
      this.pnlInvokeButtonPadding.Location = new Point(8, 261);
      this.pnlInvokeButtonPadding.Name = "pnlInvokeButtonPadding";
      this.pnlInvokeButtonPadding.Size = new Size(343, 8);
      this.pnlInvokeButtonPadding.TabIndex = 10;
      // 
      // btnInvoke
      // 
      this.btnInvoke.Dock = DockStyle.Bottom;
      this.btnInvoke.Location = new Point(8, 269);
      this.btnInvoke.Name = "btnInvoke";
      this.btnInvoke.Size = new Size(343, 23);
      this.btnInvoke.TabIndex = 9;
      this.btnInvoke.Text = "Invoke";
      this.btnInvoke.UseVisualStyleBackColor = true;
      this.btnInvoke.Click += new EventHandler(this.btnInvoke_Click);
      // 
      // gbxEvents
      // 
      this.gbxEvents.Controls.Add(this.lbxEvents);
      this.gbxEvents.Dock = DockStyle.Fill;
      this.gbxEvents.Location = new Point(0, 0);
      this.gbxEvents.Name = "gbxEvents";
      this.gbxEvents.Size = new Size(359, 71);
      this.gbxEvents.TabIndex = 0;
      this.gbxEvents.TabStop = false;
      this.gbxEvents.Text = "Events";
      // 
      // lbxEvents
      // 
      this.lbxEvents.Dock = DockStyle.Fill;
      this.lbxEvents.FormattingEnabled = true;
      this.lbxEvents.Location = new Point(3, 16);
      this.lbxEvents.Name = "lbxEvents";
      this.lbxEvents.Size = new Size(353, 43);
      this.lbxEvents.TabIndex = 0;
      // 
      // TestMethodsForm
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(569, 391);
      this.Controls.Add(this.scSplitContainer);
      this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
      this.MinimumSize = new Size(480, 160);
      this.Name = "TestMethodsForm";
      this.Padding = new Padding(8);
      this.Text = " Test Methods";
      this.gbxMethods.ResumeLayout(false);
      this.gbxMethods.PerformLayout();
      this.scSplitContainer.Panel1.ResumeLayout(false);
      this.scSplitContainer.Panel2.ResumeLayout(false);
      this.scSplitContainer.ResumeLayout(false);
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.ResumeLayout(false);
      this.gbxParameters.ResumeLayout(false);
      this.gbxEvents.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    #endregion

  }

}
