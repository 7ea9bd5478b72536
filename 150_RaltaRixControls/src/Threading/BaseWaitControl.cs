/*
 * Base class for wait controls hosted as a FlexFittingHost. Initialize replaces the header
 * fittings with two entries, both found by reflection on the runtime type: an "Execute" fitting
 * bound to a "DoWork" method and the WaitCompleted event, and an editable Timeout fitting bound to
 * the TimedOut event. Derived classes report the outcome through FireWaitCompleted or
 * FireTimedOut. GetUniquePropertyName finds the first free "Handle" property name.
 */
namespace RaltaRix.Controls.Threading
{
  using System;
  using System.ComponentModel;
  using System.Reflection;

  using RaltaRix.Automation;
  using RaltaRix.Design;
  using RaltaRix.Reflection;
  using RaltaRix.TypeManagement;
  using Torrovio.RaltaRix;

  #region BaseWaitControl Class

  [ToolboxItem(true), ConnectionBlock("RaltaRix.Controls.Design.ConnectionBlocks.WaitBlock", "RaltaRix.Controls.Design"),Scope(ConnectableScope.Global, true)]
  [MemberRemovedBehavior(false)]
  public abstract class BaseWaitControl : FlexFittingHost
  {
    #region Class Data
    private const string PROP_BASE_NAME = "Handle";
    private const int DEFAULT_TIMEOUT = 10000;
    /// <summary>
    /// Starts at the same value as the DefaultValue attribute, so an untouched control reports
    /// Timeout as unedited.
    /// </summary>
    private int mTimeout = DEFAULT_TIMEOUT;
    #endregion

    #region Constructors
    public BaseWaitControl()
    {
      this.NameFittingsForInputs = true;
    }
    #endregion

    #region Public Properties
    public override string DisplayName
    {
      get
      {
        return "Execute";
      }
    }
    #endregion

    #region Events
    public event ExecutionEventHandler TimedOut;
    public event ExecutionEventHandler WaitCompleted;
    #endregion

    #region Fitting-Exposed Properties

    /// <summary>
    /// Default timeout; 10000
    /// </summary>
    [DefaultValue(DEFAULT_TIMEOUT), MemberVisibility(MemberVisibilityLevel.System)]
    public int Timeout
    {
      get
      {
        return mTimeout;
      }
      set
      {
        mTimeout = value;
      }
    }

    #endregion

    #region Overrides

    /// <summary>
    /// Initializes the fittings in this instance.
    /// </summary>
    protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
    {
      base.Initialize (serviceProvider, initialCreate);
      
      // Clearing after base.Initialize means any header fittings the base added are dropped,
      // leaving only the two added below.
      HeaderFittings.Clear();

      // Looked up by name on the derived type, so a subclass must expose a public DoWork; if none
      // exists, methodInfo is null.
      MethodInfo methodInfo	= this.GetType().GetMethod("DoWork");
      EventInfo eventInfo		= this.GetType().GetEvent("WaitCompleted");
      HeaderFittings.Add(new ExecutionFitting("Execute", this.UniqueId, methodInfo, this.UniqueId, eventInfo, serviceProvider));

      eventInfo = this.GetType().GetEvent("TimedOut");
      PropertyInfo propertyInfo = this.GetType().GetProperty("Timeout");
      // Only a value other than 10000 counts as edited: 5000 gives true, 10000 gives false.
      bool edited = (Timeout == DEFAULT_TIMEOUT) ? false : true;
      EditableFitting editableFitting = new EditableFitting(UniqueId, 
                                                            propertyInfo, 
                                                            this.UniqueId, 
                                                            eventInfo,
                                                            FittingEditStyle.EditableDropDown,
                                                            "Timeout", 
                                                            "Timeout",
                                                            edited, 
                                                            Site);
      editableFitting.ShowEditedPrefix = true;

      HeaderFittings.Add(editableFitting);
    }

    #endregion

    #region Event Fires
    protected void FireTimedOut(ExecutionEventArgs e)
    {
      // The null check makes firing with no subscribers a no-op.
      if(TimedOut != null)
      {
        TimedOut(this, e);
      }
    }

    protected void FireWaitCompleted(ExecutionEventArgs e)
    {
      if(WaitCompleted != null)
      {
        WaitCompleted(this, e);
      }
    }
    #endregion

    #region Utility Functions
    /// <summary>
    /// Tries Handle1, Handle2 and so on until Reflector.GetProperty returns null. If Handle1 and
    /// Handle2 exist, Handle3 is returned. The loop has no upper bound.
    /// </summary>
    protected string GetUniquePropertyName()
    {
      int index = 1;
      string propertyName = string.Empty;
      do
      {
        PropertyInfo pi = Reflector.GetProperty(PROP_BASE_NAME + index.ToString(), this);

        if (pi == null)
        {
          propertyName = PROP_BASE_NAME + index.ToString();
        }

        index += 1;
      }
      while (propertyName == string.Empty);

      return propertyName;
    }

    /// <summary>
    /// Returns this instance.
    /// </summary>
    public override object GetInstance(ExecutionEventArgs executionArgs)
    {
      // The control itself is the execution target, whatever the arguments.
      return this;
    }
    #endregion
  }

  #endregion
}
