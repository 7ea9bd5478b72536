/*
 * Configures the Drift COM text adapter. The designer sets a configuration file name and a session
 * name. Four timeout properties read and write `DriftTimeout` settings rather than fields of this
 * object. Validation checks both names before handing off to the base class.
 * `BuildScreenDefinitions` registers the screen size for each host type, and `CreateSession`
 * passes the chosen definition, the async flag and both names into a new `DriftCOMSession`.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using RaltaRix.Adapters.Text.Host.Eltera.Drift.Common;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;

namespace RaltaRix.Adapters.Text.Host.Eltera.Drift.COM
{
    public class DriftCOMAdapter : TextAdapter
    {
        /// <summary>
        /// Stays null until set; `ValidateProperties` rejects null, empty or whitespace-only
        /// values, so a session is normally built only with a real file name.
        /// </summary>
        protected String mConfigFile;
        protected String mSessionName;

        #region Constructor

        public DriftCOMAdapter()
        {
            // The adapter does not use asynchronous notification; `CreateSession` passes this
            // value unchanged to the session.
            mSupportsAsyncNotification = false;
        }
        #endregion

        #region Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Editor(typeof(DriftFileNameEditor), typeof(UITypeEditor))]
        [Description("Name of the configuration file")]
        public String ConfigFile
        {
            get { return mConfigFile; }
            set { mConfigFile = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Drift session name")]
        public String SessionName
        {
            get { return mSessionName; }
            set { mSessionName = value; }
        }

        #region Drift Configuration Properties

        /// <summary>
        /// None of these four properties stores a value on the adapter. A set goes straight into
        /// `DriftTimeout`, so any code reading `DriftTimeout` sees the new value.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Timeout in milliseconds to wait for AxSessionForm thread")]
        public int MonitorFormTimeout
        {
            get { return DriftTimeout.MonitorForm.Timeout; }
            set { DriftTimeout.MonitorForm.Timeout = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Timeout in milliseconds to wait for Drift host ready callback after connecting to a session")]
        public int HostReadyTimeout
        {
            get { return DriftTimeout.HostReady.Timeout; }
            set { DriftTimeout.HostReady.Timeout = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Timeout in milliseconds to wait for Drift to indicate data retrieved from host after sending an attention key")]
        public int ScreenReadyTimeout
        {
            get { return DriftTimeout.ScreenReady.Timeout; }
            set { DriftTimeout.ScreenReady.Timeout = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Description("Timeout in seconds used to set the Drift timeout property which should represent the seconds to wait for response from the host before sending host timeout callback message")]
        public int DriftReadyTimeout
        {
            get { return DriftTimeout.DriftReady.Timeout; }
            set { DriftTimeout.DriftReady.Timeout = value; }
        }
        #endregion
        #endregion

        #region Abstract method implementations

        /// <summary>
        /// Collects both name errors before returning, so with both names blank `errors` reads
        /// "ConfigFile cannot be blank. SessionName cannot be blank". Only when both names pass
        /// does base validation run.
        /// </summary>
        public override Boolean ValidateProperties(out string errors)
        {
            Boolean valid = true;
            errors = "";

            if (mConfigFile == null || mConfigFile.Trim() == String.Empty)
            {
                errors = "ConfigFile cannot be blank. ";
                valid = false;
            }

            if (mSessionName == null || mSessionName.Trim() == String.Empty)
            {
                errors += "SessionName cannot be blank";
                valid = false;
            }

            if (valid)
            {
                // The base call's out parameter replaces `errors`, so the text reflects only the
                // base checks from here on.
                valid = base.ValidateProperties(out errors);
            }

            return valid;
        }

        /// <summary>
        /// Registers rows and columns per host type: model 2 and UNIX are 24x80, model 3 is 32x80,
        /// model 4 is 43x80, and model 5 is 27x132. The 3270 entries share the first flag, UNIX
        /// differs in the first two, and only model 2 sets the third.
        /// </summary>
        protected internal override void BuildScreenDefinitions()
        {
            TextAdapter.ScreenDefinitions.Add(DriftCOMHostType.TN3270m2,
                new TextScreenDefinition(24, 80, DriftCOMHostType.TN3270m2,
                true, false, true));

            TextAdapter.ScreenDefinitions.Add(DriftCOMHostType.TN3270m3,
                new TextScreenDefinition(32, 80, DriftCOMHostType.TN3270m3,
                true, false, false));

            TextAdapter.ScreenDefinitions.Add(DriftCOMHostType.TN3270m4,
                new TextScreenDefinition(43, 80, DriftCOMHostType.TN3270m4,
                true, false, false));

            TextAdapter.ScreenDefinitions.Add(DriftCOMHostType.TN3270m5,
                new TextScreenDefinition(27, 132, DriftCOMHostType.TN3270m5,
                true, false, false));

            TextAdapter.ScreenDefinitions.Add(DriftCOMHostType.UNIX,
                new TextScreenDefinition(24, 80, DriftCOMHostType.UNIX,
                false, true, false));
        }

        /// <summary>
        /// `mScreenDefinition` comes from the base class; the two names are passed as they stand
        /// after validation.
        /// </summary>
        protected override NativeSession CreateSession()
        {
            return new DriftCOMSession(mScreenDefinition, mSupportsAsyncNotification, mConfigFile, mSessionName);
        }
        #endregion
    }
}
