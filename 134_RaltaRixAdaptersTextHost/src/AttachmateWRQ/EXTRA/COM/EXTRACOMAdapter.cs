/*
 * Configures an EXTRA host adapter that is reached through a COM interface and identified by a
 * session short name. The constructor turns asynchronous notification off, ValidateProperties
 * requires ShortName before deferring to the base checks, BuildScreenDefinitions registers fixed
 * row and column sizes per host type, and CreateSession passes the current screen definition, the
 * notification flag and the short name into a new EXTRACOMSession.
 */
using System;
using System.ComponentModel;
using Diagnostic = RaltaRix.Diagnostics.Diagnostic;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Utils;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.COM
{
    public class EXTRACOMAdapter : TextAdapter
    {
        #region Constructors
        /// <summary>
        /// Runs after the base constructor, so the false written to mSupportsAsyncNotification
        /// replaces whatever the base set; CreateSession later hands this value to each session.
        /// </summary>
        public EXTRACOMAdapter()
            : base()
        {
            //current restriction becasue of COM based interface
            mSupportsAsyncNotification = false;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the short name assigned to the window.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public HostSessionId ShortName
        {
            get { return mShortName; }
            set { mShortName = value; }
        }
        #endregion

        #region Methods
        public override bool ValidateProperties(out string errors)
        {
            // The out parameter must be assigned on every path; it stays empty only until a
            // failure message or the base result replaces it.
            errors = String.Empty;

            //validate ShortName is not 0
            if (mShortName == HostSessionId.None)
            {
                // A missing short name fails at once and the base validation is skipped, so only
                // this one message is reported.
                errors = "ShortName must have a value A-Z";
                return false;
            }

            // When the short name is set, both the return value and errors come entirely from the
            // base check.
            return base.ValidateProperties(out errors);
        }

        #region Internal methods

        #region Protected methods

        /// <summary>
        /// Builds the collection of screen definitions supported by this adapter
        /// </summary>
        protected internal override void BuildScreenDefinitions()
        {
            // define the rows x cols per the EXTRA documentation
            ScreenDefinitions.Add(EXTRACOMHostType.TN3270m2, new TextScreenDefinition(24, 80, EXTRACOMHostType.TN3270m2, true, false, true));
            // Sizes are rows by columns: model 2 is 24 x 80, model 3 is 32 x 80, model 4 is 43 x
            // 80 and model 5 is 27 x 132; the 5250 types reuse 24 x 80 and 27 x 132.
            ScreenDefinitions.Add(EXTRACOMHostType.TN3270m3, new TextScreenDefinition(32, 80, EXTRACOMHostType.TN3270m3, true, false, false));
            ScreenDefinitions.Add(EXTRACOMHostType.TN3270m4, new TextScreenDefinition(43, 80, EXTRACOMHostType.TN3270m4, true, false, false));
            ScreenDefinitions.Add(EXTRACOMHostType.TN3270m5, new TextScreenDefinition(27, 132, EXTRACOMHostType.TN3270m5, true, false, false));
            ScreenDefinitions.Add(EXTRACOMHostType.TN5250m2, new TextScreenDefinition(24, 80, EXTRACOMHostType.TN5250m2, true, false, false));
            ScreenDefinitions.Add(EXTRACOMHostType.TN5250m5, new TextScreenDefinition(27, 132, EXTRACOMHostType.TN5250m5, true, false, false));
            // UNIX is the only entry whose first flag is false and second flag true; EXTRACOMField
            // runs no attribute parser for this type.
            ScreenDefinitions.Add(EXTRACOMHostType.UNIX, new TextScreenDefinition(24, 80, EXTRACOMHostType.UNIX, false, true, false));
        }

        ///<inheritdoc/>
        protected override NativeSession CreateSession()
        {
            // Each call builds a new session from the adapter's current screen definition,
            // notification flag and short name.
            return new EXTRACOMSession(mScreenDefinition, mSupportsAsyncNotification, mShortName);
        }
        #endregion

        #region Data members

        /// <summary>
        /// Backs ShortName; HostSessionId.None means unset and makes ValidateProperties fail.
        /// </summary>
        protected HostSessionId mShortName;

        #endregion

        #endregion

        #endregion
    }
}
