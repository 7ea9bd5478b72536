/*
 * Text adapter for wIntegrate driven through COM. In the designer, the session file is chosen
 * through the wIntegrate file picker, and validation rejects a blank session name before the base
 * checks run. A single 24x80 UNIX screen definition is registered. Each connect creates a
 * wIntegrateCOMSession from the selected screen definition, the sync-only notification flag and
 * the session name.
 */
using System.ComponentModel;
using System.Drawing.Design;

using RaltaRix.Adapters.Text.Host.IBM.wIntegrate.Common;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;

namespace RaltaRix.Adapters.Text.Host.IBM.wIntegrate.COM {
  public class wIntegrateCOMAdapter : TextAdapter {
    protected string mSessionName;

    public wIntegrateCOMAdapter() {
      // we don't need to support async notifications
      // since the base adapter model is sync based
      mSupportsAsyncNotification = false;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Editor(typeof(wIntegrateFileNameEditor), typeof(UITypeEditor))]
    public string SessionName {
      get {
        return mSessionName;
      }

      set {
        mSessionName = value;
      }
    }

    /// <summary>
    /// Returns false with a message when the name is null or only whitespace; otherwise the base
    /// validation decides both the result and the errors text.
    /// </summary>
    public override bool ValidateProperties(out string errors) {
      errors = string.Empty;

      // Be sure we have a valid application and session name
      if (mSessionName == null || mSessionName.Trim() == string.Empty) {
        errors = "SessionName cannot be blank";
        return false;
      }

      return base.ValidateProperties(out errors);
    }

    protected internal override void BuildScreenDefinitions() {
      // Of course, these are hard coded for now
      ScreenDefinitions.Add(wIntegrateCOMHostType.UNIX,
                            new TextScreenDefinition(24, 80, wIntegrateCOMHostType.UNIX, false, true, true));
    }

    /// <summary>
    /// Called on connect; mScreenDefinition is expected to be one of the definitions registered
    /// above.
    /// </summary>
    protected override NativeSession CreateSession() {
      return new wIntegrateCOMSession(mScreenDefinition, mSupportsAsyncNotification, mSessionName);
    }
  }
}
