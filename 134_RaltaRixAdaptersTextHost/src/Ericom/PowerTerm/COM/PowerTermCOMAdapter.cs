/*
 * Configures a text adapter that drives a terminal emulator through COM. The designer sets the
 * setup-file session name, the executable path, the startup delay and the restart flag.
 * ValidateProperties checks the first two, and CreateSession passes all of them to a new
 * PowerTermCOMSession. BuildScreenDefinitions registers one 24-row by 80-column UNIX layout in the
 * shared TextAdapter.ScreenDefinitions table. Window commands such as Focus or Hide are forwarded
 * to the current session, so a session must exist before they are called.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Text.NativeInterfaces;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.Common;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.COM
{
    public class PowerTermCOMAdapter : TextAdapter
    {
        /// <summary>
        /// Setup-file name that the session quotes as the emulator's launch argument and then looks
        /// up, trimmed, in the Running Object Table.
        /// </summary>
        protected string mSessionName;

        private string mHostName;
        private int mPortNumber;
        private string mPowerTermPath = @"C:\Program Files\Ericom Software\PowerTerm Enterprise\ptpro.exe";
        /// <summary>
        /// Milliseconds. The session waits up to this long for the process to go idle, spreads it
        /// over ten lookup retries, and sleeps half of it again before taking the application
        /// object.
        /// </summary>
        private int mStartupDelay = 5000;

        /// <summary>
        /// Passed to the session. When true, a COM failure while reading the screen of a connected
        /// session makes it disconnect and reconnect instead of throwing.
        /// </summary>
        private bool mAutoRestartEmulator = true;

        public PowerTermCOMAdapter() : base() {
            // Set in the constructor because CreateSession passes this flag to every session it
            // builds.
            mSupportsAsyncNotification = false;
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(false)]
        public string HostName
        {
            get
            {
                return this.mHostName;
            }
            set
            {
                this.mHostName = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(false)]
        public int PortNumber
        {
            get
            {
                return this.mPortNumber;
            }
            set
            {
                this.mPortNumber = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
        public string PowerTermPath
        {
            get
            {
                return mPowerTermPath;
            }
            set
            {
                mPowerTermPath = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int StartupDelay
        {
            get
            {
                return mStartupDelay;
            }
            set
            {
                mStartupDelay = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Editor(typeof(PowerTermFileNameEditor), typeof(UITypeEditor))]
        public string SessionName
        {
            get
            {
                return mSessionName;
            }
            set
            {
                mSessionName = value;
            }
        }

        /// <summary>
        /// Checks the path first and the session name second, and stops at the first failure
        /// without running the base checks. A value of only spaces counts as blank, so a path of "
        /// " returns false with the path message. The file's existence is not checked here.
        /// </summary>
        public override bool ValidateProperties(out string errors)
        {
            errors = String.Empty;

            if (mPowerTermPath == null || mPowerTermPath.Trim() == String.Empty)
            {
                errors = @"PowerTermPath cannot be blank";
                return false;
            }
            if (mSessionName == null || mSessionName.Trim() == String.Empty)
            {
                errors = @"SessionName cannot be blank";
                return false;
            }

            return base.ValidateProperties(out errors);
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Restarts emulator whether it is accidentally closed or terminated by an exception")]
        public bool AutoRestartEmulator
        {
            get
            {
                return this.mAutoRestartEmulator;
            }
            set
            {
                this.mAutoRestartEmulator = value;
            }
        }

        protected internal override void BuildScreenDefinitions()
        {
            // 24 rows by 80 columns. When this definition is in use, the session's blank-screen
            // fallback is 24 × 80 = 1920 spaces.
            TextAdapter.ScreenDefinitions.Add(PowerTermCOMHostType.UNIX, new TextScreenDefinition(24, 80, PowerTermCOMHostType.UNIX, false, true, false));
        }

        protected override NativeSession CreateSession()
        {
            // The session receives the adapter's current values, so changing a property later does
            // not affect a session that already exists.
            return new PowerTermCOMSession(this.mScreenDefinition, this.mSupportsAsyncNotification, this.mSessionName, mPowerTermPath, mStartupDelay, this.mAutoRestartEmulator);
        }

        /// <summary>
        /// The cast needs mSession to be a PowerTermCOMSession. If no session has been created,
        /// calling Focus on the null reference throws.
        /// </summary>
        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
        public override void Focus()
        {
            ((PowerTermCOMSession)mSession).Focus();
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
        public override void Maximize()
        {
            ((PowerTermCOMSession)mSession).Maximize();
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
        public override void Restore()
        {
            ((PowerTermCOMSession)mSession).Restore();
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
        public override void Minimize()
        {
            ((PowerTermCOMSession)mSession).Minimize();
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
        public override void Show()
        {
            ((PowerTermCOMSession)mSession).Show();
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
        public override void Hide()
        {
            ((PowerTermCOMSession)mSession).Hide();
        }
    }
}
