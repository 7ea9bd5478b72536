/*
 * Adapts the WinHllapi adapter to WebConnect EHLLAPI sessions. Extended functions are off and the
 * API type is fixed to enhanced EHLLAPI, both shown read-only in the designer, and the session ID
 * is hidden and skipped during validation. The adapter creates a WebConnectEHllapiSession that
 * carries the host-window setting and registers the 3270 and 5250 screen sizes. On Stop it also
 * shuts down that session's monitor after the base stop.
 */
using System;
using System.ComponentModel;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Text.WinHllapi;
using RaltaRix.Design;
using RaltaRix.Security;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Text.Host.OpenConnect.WebConnect.EHllapi
{
    public class WebConnectEHllapiAdapter : WinHllapiAdapter
    {
        [ReadOnly(true)]
        public override bool UseExtendedFunctions
        {
            get { return base.UseExtendedFunctions; }           
        }

        [ReadOnly(true)]
        public override ApiType ApiType
        {
            get { return base.ApiType; }
        }

        [Browsable(false)]
        public override HostSessionId SessionID { get; set; }

        /// <summary>
        /// These are the values that the read-only overrides above report through the base getters.
        /// </summary>
        public WebConnectEHllapiAdapter()
        {
            mUseExtendedFunctions = false;
            mApiType = ApiType.EnhancedEHllapi;
        }
       
        /// <summary>
        /// The new session is also kept in mSession, which Stop checks.
        /// </summary>
        protected override NativeSession CreateSession()
        {
            var session = new WebConnectEHllapiSession(this);
            session.ShowWinhllapiHostWindow = base.ShowWinhllapiHostWindow;
            mSession = session;
            return mSession;
        }

        /// <summary>
        /// Each definition gives rows and then columns, for example 24 by 80 for TN3270 model 2,
        /// and 27 by 132 for TN3270 model 5 and TN5250 model 5.
        /// </summary>
        protected internal override void BuildScreenDefinitions()
        {
            TextAdapter.ScreenDefinitions.Add(WinHllapiHostType.TN3270m2, new TextScreenDefinition(24, 80, WinHllapiHostType.TN3270m2, true, false, true));
            TextAdapter.ScreenDefinitions.Add(WinHllapiHostType.TN3270m3, new TextScreenDefinition(32, 80, WinHllapiHostType.TN3270m3, true, false, false));
            TextAdapter.ScreenDefinitions.Add(WinHllapiHostType.TN3270m4, new TextScreenDefinition(43, 80, WinHllapiHostType.TN3270m4, true, false, false));
            TextAdapter.ScreenDefinitions.Add(WinHllapiHostType.TN3270m5, new TextScreenDefinition(27, 132, WinHllapiHostType.TN3270m5, true, false, false));
            TextAdapter.ScreenDefinitions.Add(WinHllapiHostType.TN5250m2, new TextScreenDefinition(24, 80, WinHllapiHostType.TN5250m2, true, false, false));
            TextAdapter.ScreenDefinitions.Add(WinHllapiHostType.TN5250m5, new TextScreenDefinition(27, 132, WinHllapiHostType.TN5250m5, true, false, false));
        }

        /// <summary>
        /// The name "SessionId", in any case, is always valid with no errors; other names go to the
        /// base check.
        /// </summary>
        protected override bool ValidateProperty(string propertyName, out string errors)
        {
            bool valid = true;
            errors = string.Empty;
            if (!propertyName.Equals("SessionId", StringComparison.InvariantCultureIgnoreCase))
            {
                valid = base.ValidateProperty(propertyName, out errors);
            }
            return valid;
        }

        /// <summary>
        /// The monitor shutdown runs only when the current session is a WebConnectEHllapiSession,
        /// and only after the base stop.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            var session = mSession as WebConnectEHllapiSession;
            if (session != null)
            {
                session.ShutDownSessionMonitor();
            }
        }

        [ReadOnly(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.DeveloperReadOnly)]
        [Description("Directly copy text to screen or set cursor position followed by SendKey to update text.")]
        public override bool SetRegionTextWithSendKey
        {
            get
            {
                return true;
            }
        }
    }
}
