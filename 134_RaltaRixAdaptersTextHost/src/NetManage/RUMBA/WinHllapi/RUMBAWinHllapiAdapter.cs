/*
 * Vendor-specific WinHLLAPI adapter for RUMBA that creates RUMBA sessions on connect and offers a
 * RUMBA profile file picker for SessionName. It reports the standard WinHLLAPI API type and leaves
 * WinHLLAPI access unserialized unless that option is set.
 */
using System.ComponentModel;
using System.Drawing.Design;

using RaltaRix.Adapters.Text.Host.NetManage.RUMBA.Common;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Text.Host.NetManage.RUMBA.WinHllapi {
  public class RUMBAWinHllapiAdapter : VendorSpecificWinHllapiAdapter {
    public RUMBAWinHllapiAdapter() {
      // WinHLLAPI serialization is off by default
      mSerializeWinhllapiAccess = false;
    }

    protected override NativeSession CreateSession() {
      // CreateSession is called by NativeAdapter during it's Connect() processing
      var session = new RUMBAWinHllapiSession(this);
      session.ShowWinhllapiHostWindow = ShowWinhllapiHostWindow;
      return session;
    }

    [Editor(typeof(RUMBAFileNameEditor), typeof(UITypeEditor))]
    public override string SessionName {
      get {
        return base.SessionName;
      }

      set {
        base.SessionName = value;
      }
    }

    [Browsable(false)]
    public override ApiType ApiType {
      get {
        return ApiType.StandardWinHllapi;
      }
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Advanced)]
    [ReadOnly(true)]
    [Description("Directly copy text to screen or set cursor position followed by SendKey to update text.")]
    public override bool SetRegionTextWithSendKey {
      // Always returns true, and the property is read-only in the designer, so this behaviour
      // cannot be switched off for RUMBA.
      get {
        return true;
      }
    }
  }
}
