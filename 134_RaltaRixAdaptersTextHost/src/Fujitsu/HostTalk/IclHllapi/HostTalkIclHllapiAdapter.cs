/*
 * Configures a WinHLLAPI adapter for the HostTalk ICL emulator. It hides base settings from the
 * designer, exposes the emulator executable, session file and emulator type, and checks that both
 * paths are set. Starting registers the adapter with HostTalkIclHllapiSessionManager only when the
 * base start succeeds, and stopping unregisters it, so the manager's id search sees every started
 * adapter. CreateSession asks the manager for a free HostSessionId before building a
 * HostTalkIclHllapiSession. That session later reads Path, SessionPath and EmulatorType back from
 * this adapter when it connects. BuildScreenDefinitions makes the Custom definition, fixed at 25
 * rows, the only default.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Events;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Text.Host.Fujitsu.HostTalk.IclHllapi
{
    /// <summary>
    /// Adapter for HostTalk ICL HLLAPI emulator sessions.
    /// </summary>
    public class HostTalkIclHllapiAdapter : RaltaRix.Adapters.Text.Host.WinHllapi.WinHllapiAdapter
    {
        #region Fields
        /// <summary>
        /// Emulator executable; HostTalkIclHllapiSession reads its Length and turns it into a short
        /// path, so it must be non-null before the session connects.
        /// </summary>
        private string mPath;
        /// <summary>
        /// Session file, passed in quotes on the open-workstation command line that the session
        /// builds.
        /// </summary>
        private string mSessionPath;
        /// <summary>
        /// Its numeric value is passed to GetWorkstationName when the session builds the emulator
        /// window name, and its name is traced at connect.
        /// </summary>
        private EmulatorType mEmulatorType;
        #endregion

        #region Enhanced Properties
        /// <summary>
        /// Overriding auto-properties keep their own backing fields, so reads and writes through
        /// the virtual property use this storage and never call the base accessors. SessionID is
        /// written by CreateSession, and written again by the session whenever it retries with
        /// another id.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override HostSessionId SessionID { get; set; }

        /// <summary>
        /// Re-declared only to hide it from the property grid; the value still comes from the base.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override NativeSession Session { get { return base.Session; } }

        /// <summary>
        /// The four colour settings are hidden from the designer and, like the other auto-property
        /// overrides here, held in this class's own fields.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override Color ProtectedHigh { get; set; }
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override Color UnprotectedHigh { get; set; }
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override Color ProtectedNormal { get; set; }
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override Color UnprotectedNormal { get; set; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override bool FastFieldQuery { get; set; }

        /// <summary>
        /// Hidden from the designer like the settings above; the value lives in this override's own
        /// field.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override bool DoWinHllapiCleanupOnShutdown { get; set; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override AdapterEventsConfiguration MonitoredEvents { get; set; }
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override MonitorEventsMode MonitorEventsMode { get; set; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override bool UseExtendedFunctions { get; set; }
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Developer)]
        public override bool ShowHiddenFields { get; set; }
        #endregion

        #region Read only properties
        /// <summary>
        /// Gets the type of Api invocation employed by this instance.
        /// </summary>
        [ReadOnly(true)]
        public override ApiType ApiType { get { return base.ApiType; } }

        /// <summary>
        /// Marked read-only for the designer, but the setter still writes the base field
        /// mEnhancedHllapi, which the constructor sets to false.
        /// </summary>
        [ReadOnly(true)]
        public override bool EnhancedHllapi
        {
            get { return mEnhancedHllapi; }
            set { mEnhancedHllapi = value; }
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets or sets the path to the emulator executable.
        /// </summary>
        [Description("The path to the HostTalk emulator executable")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Editor("RaltaRix.Design.FileNameEditor, RaltaRix.Design", typeof(UITypeEditor))]
        [FileNameDialog(null, "Executable Files (*.exe)|*.exe|All Files (*.*)|*.*")]
        [MemberVisibility(MemberVisibilityLevel.Partner)]
        public string Path { get { return mPath; } set { mPath = value; } }
        /// <summary>
        /// Gets or sets the path to the host session file.
        /// </summary>
        [Description("The path to the HostTalk emulator session file")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Editor("RaltaRix.Design.FileNameEditor, RaltaRix.Design", typeof(UITypeEditor))]
        [FileNameDialog(null, "All Files (*.*)|*.*")]
        [MemberVisibility(MemberVisibilityLevel.Partner)]
        public string SessionPath { get { return mSessionPath; } set { mSessionPath = value; } }
        /// <summary>
        /// Gets or sets the type of emulator to launch, using launches the HostTalk emulator in 7561 or VT320 mode.
        /// </summary>
        [Description("The HostTalk emulator type (7561 or VT320)")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public EmulatorType EmulatorType { get { return mEmulatorType; } set { mEmulatorType = value; } }
        #endregion

        #region Constructor
        /// <summary>
        /// Fixes the API mode for this emulator: enhanced EHLLAPI calls, extended functions off and
        /// EnhancedHllapi false. These assignments write base fields directly.
        /// </summary>
        public HostTalkIclHllapiAdapter()
            : base()
        {
            mUseExtendedFunctions = false;
            mApiType = ApiType.EnhancedEHllapi;
            mEnhancedHllapi = false;
        }
        #endregion

        #region Protected overridables
        /// <summary>
        /// Starts this instance.
        /// </summary>
        /// <returns>true if the instance was started, otherwise false.</returns>
        protected override bool StartAdapter()
        {
            // Registration only follows a successful base start, so a failed start leaves the
            // manager's list unchanged.
            bool bSuccess = base.StartAdapter();
            if (bSuccess)
            {
                HostTalkIclHllapiSessionManager.AddAdapter(this);
            }
            return bSuccess;
        }

        /// <summary>
        /// Stops this instance.
        /// </summary>
        public override void Stop()
        {
            // The adapter is removed after the base stop. RemoveAdapter only traces a warning if
            // the adapter was never added, so stopping an adapter whose start failed does not
            // throw.
            base.Stop();
            HostTalkIclHllapiSessionManager.RemoveAdapter(this);
        }

        /// <summary>
        /// Creates the session used by this adapter.
        /// </summary>
        protected override NativeSession CreateSession()
        {
            // Picks the first HostSessionId above None, other than Dynamic, that no started and
            // connected adapter holds. If none is free, the manager returns None and the session
            // is still built with it. OpenAvailableSession then skips its loop, and the connect
            // fails with the session-in-use code.
            SessionID = HostTalkIclHllapiSessionManager.FindAvailableSessionId();
            // The enum's integer value becomes the HLLAPI session character, and the host-window
            // visibility setting is copied from this adapter.
            NativeSession result = new HostTalkIclHllapiSession((char)(int)SessionID, this)
            {
                ShowWinhllapiHostWindow = ShowWinhllapiHostWindow,
            };
            return result;
        }

        /// <summary>
        /// Validates the properties which are referenced to support functional operation of this instance.
        /// </summary>
        /// <param name="errors">Validation diagnostics.</param>
        /// <returns>true if the object is validated, otherwise false.</returns>
        public override bool ValidateProperties(out string errors)
        {
            // Checks run in the listed order and stop at the first failure, so errors carries only
            // that one message; DllName falls through to the base check.
            bool bIsValid = true;
            string[] propertiesToValidate = new string[] { "Path", "SessionPath", "DllName" };
            errors = string.Empty;

            foreach (string propertyToValidate in propertiesToValidate)
            {
                if (ValidateProperty(propertyToValidate, out errors) == false)
                {
                    bIsValid = false;
                    break;
                }
            }

            return bIsValid;
        }

        /// <summary>
        /// Validates the property by name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="errors">Validation diagnostics.</param>
        /// <returns>true if the property is valid, otherwise false.</returns>
        protected override bool ValidateProperty(string propertyName, out string errors)
        {
            bool bIsValid = true;
            errors = string.Empty;

            // Names match case-insensitively. Only a null or empty value is rejected; the file
            // itself is not checked.
            if (propertyName.Equals("Path", StringComparison.InvariantCultureIgnoreCase))
            {
                if (string.IsNullOrEmpty(mPath))
                {
                    bIsValid = false;
                    errors = "Path cannot be blank";
                }
            }
            else if (propertyName.Equals("SessionPath", StringComparison.InvariantCultureIgnoreCase))
            {
                if (string.IsNullOrEmpty(mSessionPath))
                {
                    bIsValid = false;
                    errors = "SessionPath cannot be blank";
                }
            }
            else
            {
                // Every other property name, including DllName, is judged by the base class.
                bIsValid = base.ValidateProperty(propertyName, out errors);
            }

            return bIsValid;
        }

        /// <summary>
        /// Builds the screen definitions.
        /// </summary>
        protected internal override void BuildScreenDefinitions()
        {
            // The base builds the standard set first; this override only adjusts the Custom entry
            // inside it.
            base.BuildScreenDefinitions();
            TextScreenDefinition customScreen = null;
            if (TextAdapter.ScreenDefinitions.Contains(RaltaRix.Adapters.Text.WinHllapi.WinHllapiHostType.Custom))
            {
                customScreen = TextAdapter.ScreenDefinitions[RaltaRix.Adapters.Text.WinHllapi.WinHllapiHostType.Custom] as TextScreenDefinition;
            }
            // Without a Custom definition the error is traced, and the definitions stay as the
            // base built them, defaults included.
            if (customScreen == null)
            {
                Diagnostic.TraceError(TraceCategory.TEXT_SCREENS, this, null, string.Format("{0}: Custom screen definition not found in {1} screen definitions", "HostTalkIclHllapiAdapter.BuildScreenDefinitions", TextAdapter.ScreenDefinitions.Count));
                return;
            }
            // Clearing every default flag first leaves Custom as the single default once it is set
            // below. Items that are not TextScreenDefinition are skipped.
            foreach (object item in TextAdapter.ScreenDefinitions)
            {
                TextScreenDefinition screenDef = item as TextScreenDefinition;
                if (screenDef != null)
                {
                    screenDef.IsDefault = false;
                }
            }
            // Custom is fixed at 25 rows, whatever the base assigned.
            customScreen.Rows = 25;
            customScreen.IsDefault = true;
        }
        #endregion
    }
}
