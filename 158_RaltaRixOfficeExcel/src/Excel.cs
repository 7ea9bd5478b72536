/*
 * Provides design-time support for an Excel connector component and the range components tied to
 * it. The connector designer subscribes to component add and remove events in Initialize and
 * unsubscribes in Dispose. While its own "Add Range" verb is running, it stamps each new range
 * with the connector's unique id. When the connector is removed, it asks for confirmation and then
 * destroys the linked ranges, or throws to stop the removal. The range designer's verbs jump to
 * the owning connector or report whether the setup is valid, and its default action runs that
 * validation. Both designers enable their verbs only while the active design component's site is
 * in design mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Office.Excel;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Office.Excel
{
  /// <summary>
  /// Designer for connector
  /// </summary>
  public class ExcelConnectorDesigner : ComponentDesigner
  {
    #region Locals

    /// <summary>
    /// Set once in Initialize and cleared in Dispose; the event handlers and verbs read it without
    /// a null check, so they assume Initialize succeeded.
    /// </summary>
    private ExcelConnector mComponent;
    private IDesignerShell mDesignerShell;
    private IUIService mUIService;
    private IComponentChangeService mComponentChangeService;
    #endregion

    #region Initialize
    /// <summary>
    /// Initializes the designer with the specified component.
    /// </summary>
    /// <param name="component">The <see cref="T:System.ComponentModel.IComponent"/> to associate with the designer.</param>
    public override void Initialize(IComponent component)
    {
      base.Initialize(component);

      mComponent = component as ExcelConnector;
      // A designer attached to any other component type fails here, before any service is fetched
      // or any event is hooked.
      if (mComponent == null) throw new ArgumentException(string.Format("{0} must be a descendant of {1} type.", component, typeof(ExcelConnector)));

      mDesignerShell = component.Site.GetService<IDesignerShell>(true);
      mUIService = component.Site.GetService<IUIService>(true);

      //register for component events
      mComponentChangeService = component.Site.GetService<IComponentChangeService>(true);
      // These events fire for every component in the host, not just this one, so each handler
      // filters on its own.
      mComponentChangeService.ComponentRemoving += ComponentChangeService_ComponentRemoving;
      mComponentChangeService.ComponentAdding += ComponentChangeService_ComponentAdding;
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="T:System.ComponentModel.MarshalByValueComponent"/> and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The null check covers a Dispose that follows an Initialize which threw before the events
        // were hooked.
        if (mComponentChangeService != null)
        {
          mComponentChangeService.ComponentRemoving -= ComponentChangeService_ComponentRemoving;
          mComponentChangeService.ComponentAdding -= ComponentChangeService_ComponentAdding;
          mComponentChangeService = null;
        }
        mComponent = null;
        mDesignerShell = null;
        mUIService = null;
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Verbs
    /// <summary>
    /// Built on first access and reused afterwards; only the Enabled flags are refreshed on each
    /// get.
    /// </summary>
    DesignerVerbCollection mVerbs;

    public override DesignerVerbCollection Verbs
    {
      get
      {
        IDesignComponent dComponent = mDesignerShell.GetActiveDesignComponent();
        // With no active design component, a fresh empty collection is returned and the cache
        // stays unbuilt.
        if (dComponent == null) return new DesignerVerbCollection();

        if (mVerbs == null)
        {
          mVerbs = new DesignerVerbCollection();

          DesignerVerb verb;
          verb = new DesignerVerb("Add Range", new EventHandler(AddRange));
          mVerbs.Add(verb);
          verb = new DesignerVerb("Open", new EventHandler(OpenWorkbook));
          mVerbs.Add(verb);
        }

        // A null site makes the comparison null == true, which is false, so every verb is
        // disabled.
        bool activeDesignMode = dComponent.Site?.DesignMode == true;
        foreach (DesignerVerb verb in mVerbs) verb.Enabled = activeDesignMode;
        return mVerbs;
      }
    }
    #endregion

    #region Handle Events

    /// <summary>
    /// Runs for every removal in the host; the reference check ignores every component except this
    /// designer's connector.
    /// </summary>
    void ComponentChangeService_ComponentRemoving(object sender, ComponentEventArgs e)
    {
      // Check to see if this call applies to our component...
      if (!object.ReferenceEquals(e.Component, mComponent)) return;

      //get associated ranges to delete
      List<ExcelRange> ranges = mComponent.GetRanges();
      // A connector with no linked ranges is removed without any prompt.
      if (ranges.Count > 0)
      {
        List<string> rangeNames = new List<string>();
        // Names come from each range's site, so every range returned is expected to be sited.
        ranges.ForEach(delegate(ExcelRange r) { rangeNames.Add(r.Site.Name); });
        // Sorting gives a stable list, e.g. ranges named R2 and R1 are shown as R1 then R2, one
        // per line.
        rangeNames.Sort();
        StringBuilder sb = new StringBuilder();
        rangeNames.ForEach(delegate(string r) { sb.AppendLine(r); });

        string message = string.Format("Deleting '{0}' will also delete the following associated range(s):\r\n\r\n{1}\r\nDo you wish to continue?", mComponent.Site.Name, sb);
        // Answering No throws out of the removing event, so no range is destroyed and the removal
        // does not complete normally.
        if (mUIService.ShowMessage(message, "Confirmation", MessageBoxButtons.YesNo) == DialogResult.No)
          throw new DeleteAbortedException("'" + mComponent.Site.Name + "' deletion aborted.");
        else
        {
          IDesignerHost host = mComponent.Site.GetService<IDesignerHost>(true);
          // The ranges are destroyed while the connector is still being removed, so none of them
          // is left pointing at a missing connector.
          foreach (ExcelRange child in ranges) host.DestroyComponent(child);
        }
      }
    }

    /// <summary>
    /// True only around the CreateComponent call in AddRange, so ranges added any other way keep
    /// their existing connector id.
    /// </summary>
    private bool mAddingRange = false;
    void ComponentChangeService_ComponentAdding(object sender, ComponentEventArgs e)
    {
      //if component being added is not a range, or we are not adding a range, get the hell out
      if (!mAddingRange) return;
      ExcelRange excelRange = e.Component as ExcelRange;
      // Other component types created during that window are ignored.
      if (excelRange == null) return;

      //ok, let's set the connector ID that associates this range with our parent connector
      excelRange.ConnectorId = ExtendedProperty.GetUniqueId(mComponent);
    }


    #endregion

    #region Verb Handling

    /// <summary>
    /// Adds a new Range component to the control.
    /// </summary>
    void AddRange(object sender, EventArgs e)
    {
      //if the designer thinks us as not being in design mode, then nevermind
      if (mDesignerShell.GetActiveDesignComponent().Site?.DesignMode == false) return;

      // The guard above returns only when DesignMode is explicitly false. A null site yields null
      // and falls through.
      ISelectionService selSvc = mComponent.Site.GetService<ISelectionService>(true);
      IComponentChangeService changeSvc = mComponent.Site.GetService<IComponentChangeService>(true);
      IDesignerHost host = mComponent.Site.GetService<IDesignerHost>(true);

      //Flag the activity of adding a range so that we can properly
      //join range with connector when ComponentAdding event
      //is raised.
      mAddingRange = true;
      // CreateComponent raises ComponentAdding synchronously, which is where the flag makes the
      // new range take this connector's id.
      ExcelRange newRange;
      try
      {
        //Use the DesignerHost service to create a new ExcelRange instance
        newRange = (ExcelRange)host.CreateComponent(typeof(ExcelRange));
      }
      finally
      {
        // Resetting in finally keeps the flag from staying set if creation throws, which would
        // otherwise tag unrelated later additions.
        mAddingRange = false;
      }

      //Get a property descriptor for the name
      PropertyDescriptor namePropertyDescriptor = TypeDescriptor.GetProperties(newRange)["Name"];

      //Tell the designer host that components have changed
      changeSvc.OnComponentChanged(newRange, namePropertyDescriptor, newRange.Site.Name, newRange.Site.Name);

      //Select the new range component
      selSvc.SetSelectedComponents(new ExcelRange[] { newRange });

    }

    /// <summary>
    /// Opens the configured workbook in whatever program the shell associates with it.
    /// </summary>
    void OpenWorkbook(object sender, EventArgs e)
    {
      IUIService uiSvc = mComponent.Site.GetService<IUIService>(true);

      //get file to open
      string fileToOpen = SecurityUtils.GetSecureFileName(mComponent.FileName, true);
      // A missing or empty file name is reported to the user and nothing is started.
      if (string.IsNullOrEmpty(fileToOpen))
      {
        uiSvc.ShowError("Workbook file name must be setup first.");
        return;
      }
      // The existence check gives a clear message here instead of a shell error from
      // Process.Start.
      if (!System.IO.File.Exists(fileToOpen))
      {
        uiSvc.ShowError("Workbook '" + fileToOpen + "' does not exist.");
        return;
      }

      //let's try to open it
      try
      {
        ProcessStartInfo sInfo = new ProcessStartInfo();
        sInfo.FileName = fileToOpen;
        // Shell execution lets the operating system choose the program from the file type rather
        // than running the file directly.
        sInfo.UseShellExecute = true;
        sInfo.WindowStyle = ProcessWindowStyle.Normal;
        System.Diagnostics.Process.Start(sInfo);
      }
      catch (Exception ex)
      {
        // The failure is both shown to the user and published to diagnostics under the Office
        // category.
        uiSvc.ShowError("Error " + ex.Message + " opening workbook.");
        Diagnostic.PublishException(TraceCategory.OFFICE, ex);
      }
    }

    #endregion

    #region DoDefault

    /// <summary>
    /// Called by the designer host when the designer needs to perform its default
    /// action. The designer typically responds by creating an event handler for
    /// the "default property" of the associated component.
    /// </summary>
    public override void DoDefaultAction()
    {
    }

    #endregion

  }

  /// <summary>
  /// Designer for range
  /// </summary>
  public class ExcelRangeDesigner : ComponentDesigner
  {
    #region Locals

    /// <summary>
    /// Set in Initialize and cleared in Dispose; the verb handlers use it after Initialize.
    /// </summary>
    private ExcelRange mComponent;
    private IDesignerShell mDesignerShell;
    private IUIService mUIService;

    /// <summary>
    /// Messages shown by DoValidate for the two possible outcomes.
    /// </summary>
    const string VALID = "Excel workbook data range is valid.";
    const string INVALID = "Excel workbook data range is invalid. Please make sure connector and range are properly configured and try again.";
    #endregion

    #region Initialize
    /// <summary>
    /// Initializes the designer with the specified component.
    /// </summary>
    /// <param name="component">The <see cref="T:System.ComponentModel.IComponent"/> to associate with the designer.</param>
    public override void Initialize(IComponent component)
    {
      base.Initialize(component);

      mComponent = component as ExcelRange;
      // Rejects any non-range component before any services are fetched.
      if (mComponent == null) throw new ArgumentException(string.Format("{0} must be a descendant of {1} type.", component, typeof(ExcelRange)));

      mDesignerShell = component.Site.GetService<IDesignerShell>(true);
      mUIService = component.Site.GetService<IUIService>(true);
    }
    #endregion

    #region IDisposable Members
    /// <summary>
    /// Releases the unmanaged resources used by the <see cref="T:System.ComponentModel.MarshalByValueComponent"/> and optionally releases the managed resources.
    /// </summary>
    /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        mComponent = null;
        mDesignerShell = null;
        mUIService = null;
      }
      base.Dispose(disposing);
    }
    #endregion

    #region Verbs
    /// <summary>
    /// Created once and reused; the Enabled state is recomputed on every access.
    /// </summary>
    DesignerVerbCollection mVerbs;

    public override DesignerVerbCollection Verbs
    {
      get
      {
        if (mVerbs == null)
        {
          mVerbs = new DesignerVerbCollection();

          DesignerVerb verb;
          verb = new DesignerVerb("Connector", new EventHandler(SelectConnector));
          mVerbs.Add(verb);
          verb = new DesignerVerb("Validate", new EventHandler(DoValidate));
          mVerbs.Add(verb);
        }

        // The same rule as the connector designer applies: verbs are enabled only when the site is
        // present and in design mode.
        bool activeDesignMode = mDesignerShell.GetActiveDesignComponent().Site?.DesignMode == true;
        foreach (DesignerVerb verb in mVerbs) verb.Enabled = activeDesignMode;
        return mVerbs;
      }
    }
    #endregion

    #region DoDefault

    /// <summary>
    /// Called by the designer host when the designer needs to perform its default
    /// action. The designer typically responds by creating an event handler for
    /// the "default property" of the associated component.
    /// </summary>
    public override void DoDefaultAction()
    {
      // The default action, such as a double-click, runs the same validation as the "Validate"
      // verb.
      DoValidate(this, EventArgs.Empty);
    }
    #endregion
    /// <summary>
    /// Utility method to handle opening the associated connector 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void SelectConnector(object sender, EventArgs e)
    {
      // When the range has no resolvable connector, the verb does nothing and gives no message.
      ExcelConnector connector = (mComponent == null ? null : mComponent.GetExcelConnector());
      if (connector == null) return;

      // The parent designer is opened first so that the selection below applies to a surface that
      // contains the connector.
      ISelectionService selSvc = mComponent.Site.GetService<ISelectionService>(true);

      //open the designer, if not active
      mDesignerShell.OpenDesigner(ExtendedProperty.GetUniqueId(mComponent).ParentId);

      //select the detail
      selSvc.SetSelectedComponents(new ExcelConnector[] { connector });

    }

    /// <summary>
    /// Utility method to handle "Validate" link
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void DoValidate(object sender, EventArgs e)
    {
      // As in AddRange, only an explicit false aborts; a null site still goes on to validate.
      if (mDesignerShell.GetActiveDesignComponent().Site?.DesignMode == false) return;

      // The result is shown either as an information message or as an error, and the component is
      // left unchanged.
      if (mComponent.IsValidSetup(true))
        mUIService.ShowMessage(VALID);
      else mUIService.ShowError(INVALID);
    }

  }
}
