/*
 * Fits the emulator into the WinHllapi adapter family. CreateSession builds a
 * HostExplorerWinHllapiSession from the adapter's session name and the adapter itself, and the API
 * type is fixed to standard WinHllapi. The window commands forward to that session, which performs
 * them through COM.
 */
namespace RaltaRix.Adapters.Text.Host.Hummingbird.HostExplorer.WinHllapi
{
    public class HostExplorerWinHllapiAdapter : RaltaRix.Adapters.Text.Host.WinHllapi.VendorSpecificWinHllapiAdapter
    {
        #region Abstract Member Implements (WinHllapiAdapter)

        protected override RaltaRix.Adapters.Text.NativeClasses.NativeSession CreateSession()
        {
            HostExplorerWinHllapiSession session = new HostExplorerWinHllapiSession(this.SessionName,
                                                                                     this);

            // Copied once at creation, so a later change to the adapter's property does not reach
            // this session.
            session.ShowWinhllapiHostWindow = this.ShowWinhllapiHostWindow;
            return session;
        }


        /// <summary>
        /// Overridden only to attach the file-name editor; the value is still stored by the base
        /// property.
        /// </summary>
        [global::System.ComponentModel.Editor(typeof(global::RaltaRix.Adapters.Text.Host.AttachmateWRQ.Reflection.Common.HostExplorerFileNameEditor), typeof(global::System.Drawing.Design.UITypeEditor))]
        public override string SessionName
        {
            get { return base.SessionName; }
            set { base.SessionName = value; }
        }

        /// <summary>
        /// Hidden from the property browser and read-only, since this adapter always reports
        /// StandardWinHllapi.
        /// </summary>
        [global::System.ComponentModel.Browsable(false)]
        public override RaltaRix.Adapters.Text.Host.WinHllapi.ApiType ApiType
        {
            get { return RaltaRix.Adapters.Text.Host.WinHllapi.ApiType.StandardWinHllapi; }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Each window command uses an as-cast, so if the session is missing or of another type,
        /// the call fails with a NullReferenceException.
        /// </summary>
        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Open)]
        public override void Focus()
        {
            (mSession as HostExplorerWinHllapiSession).Focus();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Open)]
        public override void Maximize()
        {
            (mSession as HostExplorerWinHllapiSession).Maximize();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Open)]
        public override void Restore()
        {
            (mSession as HostExplorerWinHllapiSession).Restore();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Open)]
        public override void Minimize()
        {
            (mSession as HostExplorerWinHllapiSession).Minimize();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Open)]
        public override void Show()
        {
            (mSession as HostExplorerWinHllapiSession).Show();
        }

        [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Open)]
        public override void Hide()
        {
            (mSession as HostExplorerWinHllapiSession).Hide();
        }

        #endregion
    }
}
