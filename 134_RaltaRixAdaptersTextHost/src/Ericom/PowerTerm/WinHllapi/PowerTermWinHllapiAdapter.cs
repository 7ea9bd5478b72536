/*
 * Configures a WinHllapi adapter for the emulator. It adds the executable path, startup delay and
 * setup-file session name to the vendor-specific WinHllapi base. CreateSession builds a
 * PowerTermWinHllapiSession, which launches and attaches to the emulator through PowerTermCOMBase
 * before the WinHllapi connection. ValidateProperties requires the executable to exist on disk
 * before running the base checks. Window commands are forwarded to the session, which passes them
 * to its COM helper.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using RaltaRix;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters;
using RaltaRix.Design;
using FileNameEditor = System.Windows.Forms.Design.FileNameEditor;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.Common;
using RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.COM;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.WinHllapi
{
    public class PowerTermWinHllapiAdapter : VendorSpecificWinHllapiAdapter
    {
        private string mPowerTermPath = @"C:\Program Files\Ericom Software\PowerTerm Enterprise\ptpro.exe";
        /// <summary>
        /// Milliseconds, handed to the launch helper. It is used there for the idle wait, the
        /// Running Object Table retries and the extra post-lookup pause.
        /// </summary>
        private int mStartupDelay = 5000;
        private string mHostName;
        private int mPortNumber;

        public PowerTermWinHllapiAdapter(): base()
        {
            // Extended functions are switched off here and again in CreateSession.
            mUseExtendedFunctions = false;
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

        /// <summary>
        /// Storage stays in the base class. The override changes only the designer editor, to the
        /// .pts file picker.
        /// </summary>
        [Editor(typeof(RaltaRix.Adapters.Text.Host.Ericom.PowerTerm.Common.PowerTermFileNameEditor), typeof(UITypeEditor))]
        public override string SessionName
        {
            get
            {
                return base.SessionName;
            }
            set
            {
                base.SessionName = value;
            }
        }

        [Browsable(false)]
        public override ApiType ApiType
        {
            // Always reports the standard WinHllapi interface, and Browsable(false) hides it from
            // the designer.
            get
            {
                return ApiType.StandardWinHllapi;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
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

        protected override NativeSession CreateSession()
        {
            // Reset before the session is built, so the setting is off even if it was changed
            // after construction.
            mUseExtendedFunctions = false;
            // The session is stored in mSession and also returned. ShowWinhllapiHostWindow is
            // copied once here, so later changes to it do not reach this session.
            mSession = new PowerTermWinHllapiSession(SessionName, mPowerTermPath, mStartupDelay, this);
            ((PowerTermWinHllapiSession)mSession).ShowWinhllapiHostWindow = ShowWinhllapiHostWindow;
            return mSession;
        }

        public override bool ValidateProperties(out string errors)
        {
            // Checks run in order: blank path, missing file, then the base checks. A path naming a
            // missing file fails with a message that includes the path. File.Exists is also false
            // for a directory or a path the process cannot access.
            if (mPowerTermPath == null || mPowerTermPath.Trim() == String.Empty)
            {
                errors = @"PowerTermPath cannot be blank";
                return false;
            }
            if (!System.IO.File.Exists(mPowerTermPath))
            {
                errors = String.Format(@"Unable to locate PowerTerm application using the path '{0}'", this.mPowerTermPath);
                return false;
            }
            return base.ValidateProperties(out errors);
        }

        /// <summary>
        /// The cast holds only for a session built by this adapter's CreateSession. With no
        /// session, the call throws.
        /// </summary>
        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
        public override void Focus()
        {
            ((PowerTermWinHllapiSession)mSession).Focus();
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
        public override void Maximize()
        {
            ((PowerTermWinHllapiSession)mSession).Maximize();
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
        public override void Restore()
        {
            ((PowerTermWinHllapiSession)mSession).Restore();
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
        public override void Minimize()
        {
            ((PowerTermWinHllapiSession)mSession).Minimize();
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
        public override void Show()
        {
            ((PowerTermWinHllapiSession)mSession).Show();
        }

        [MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.None)]
        public override void Hide()
        {
            ((PowerTermWinHllapiSession)mSession).Hide();
        }
    }
}
