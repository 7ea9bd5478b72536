/*
 * Configures and creates the COM automation session for the text host. The adapter holds the
 * session name and the auto-restart setting, rejects a blank name, and registers a single 24x80
 * UNIX screen definition. CreateSession then hands these values, with async notification turned
 * off, to a new HostExplorerCOMSession. The window commands each cast the adapter's session to
 * that type and forward to it, so they only work once CreateSession has produced the session.
 */
namespace RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.COM
{
    public class HostExplorerCOMAdapter : TextAdapter
    {
        #region public member vars

        /// <summary>
        /// Read only when CreateSession builds the session, so a change after that does not reach a
        /// session that already exists.
        /// </summary>
        protected string mSessionName;

        #endregion

        #region Private member vars

        // By default auto restart the emulator
        private bool mAutoRestartEmulator = true;
        #endregion

        #region Constructors

        public HostExplorerCOMAdapter()
            : base()
        {

            // Turned off before any session exists, because CreateSession passes this flag into
            // the session constructor.
            mSupportsAsyncNotification = false;
        }

        #endregion

        #region Public properties

        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [global::System.ComponentModel.Editor(typeof(global::RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection.Common.HostExplorerFileNameEditor), typeof(global::System.Drawing.Design.UITypeEditor))]
        public string SessionName
        {
            get { return mSessionName; }
            set { mSessionName = value; }
        }

        /// <summary>
        /// Whether/not to re-start the emulator if it is unexpectedly closed or terminated by an exception. This is
        /// necessary in most cases since Hummingbird emulator will throw an exception if the emulator is closed while
        /// an action is taking place. This adapter will auto-restart the emulator upon an exception by default. Set this property
        /// to false to cause the emulator exception to be raised to the caller.
        /// </summary>
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Visible)]
        [global::System.ComponentModel.Description("Restarts emulator whether it is accidentally closed or terminated by an exception")]
        public bool AutoRestartEmulator
        {
            get { return mAutoRestartEmulator; }
            set { mAutoRestartEmulator = value; }
        }

        #endregion

        #region Abstract Memeber Implements (TextSessionAdapter)

        /// <summary>
        /// Validate properties and return true if valid, false if not along with a validation error description
        /// </summary>
        /// <param name="errors">Displayed in the ErrorProvider component</param>
        /// <returns>True if valid</returns>
        public override bool ValidateProperties(out string errors)
        {
            // Null, empty and whitespace-only names such as "  " all fail here, and the base
            // checks are then skipped.
            if (mSessionName == null || mSessionName.Trim() == string.Empty)
            {
                errors = "SessionName cannot be blank";
                return false;
            }
            return base.ValidateProperties(out errors);
        }

        protected internal override void BuildScreenDefinitions()
        {
            // Only one definition is registered: 24 rows by 80 columns, keyed by the UNIX host
            // type. The session's blank-screen fallback is sized from the rows and columns of the
            // definition it receives.
            ScreenDefinitions.Add(HostExplorerCOMHostType.UNIX, new RaltaRix.Adapters.Text.Utilities.TextScreenDefinition(24, 80, HostExplorerCOMHostType.UNIX, false, true, false));
        }

        protected override RaltaRix.Adapters.Text.NativeClasses.NativeSession CreateSession()
        {
            // Each flag is copied at creation. mAutoRestartEmulator decides whether a failed
            // screen read restarts the emulator or throws.
            return new HostExplorerCOMSession(mSessionName, mScreenDefinition, mSupportsAsyncNotification, mAutoRestartEmulator);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Like the other window commands below, this throws InvalidCastException if the current
        /// session is of another type, and fails if no session has been created yet.
        /// </summary>
        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Open)]
        public override void Focus()
        {
            ((HostExplorerCOMSession)mSession).Focus();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Open)]
        public override void Maximize()
        {
            ((HostExplorerCOMSession)mSession).Maximize();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Open)]
        public override void Restore()
        {
            ((HostExplorerCOMSession)mSession).Restore();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Open)]
        public override void Minimize()
        {
            ((HostExplorerCOMSession)mSession).Minimize();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Open)]
        public override void Show()
        {
            ((HostExplorerCOMSession)mSession).Show();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Open)]
        public override void Hide()
        {
            ((HostExplorerCOMSession)mSession).Hide();
        }

        #endregion
    }
}
