/*
 * Adapts an EXTRA session driven through standard WinHllapi and adds optional dynamic session
 * binding. When binding is on and the component is sited outside design mode, CreateSession asks
 * the site's IDynamicSessionManagementService for an id within the configured minimum and maximum,
 * records it in DynamicSessionID and builds an EXTRAWinHllapiSession for it; Stop hands that id
 * back first. Show and Hide fall back to the session's Visible flag when no window handle exists.
 */
using System;
using System.ComponentModel;
using Diagnostic = RaltaRix.Diagnostics.Diagnostic;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Host.WinHllapi;
using RaltaRix.AutomationBroker;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.Common;

namespace RaltaRix.Adapters.Text.Host.AttachmateWRQ.EXTRA.WinHllapi
{
    public class EXTRAWinHllapiAdapter : VendorSpecificWinHllapiAdapter
    {
        #region Constructors
        public EXTRAWinHllapiAdapter() :
            base()
        {
        }
        #endregion

        #region Properties
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Hidden)]
        public new string SessionName
        {
            // Hides the inherited SessionName with a read-only value that is always empty and is
            // kept out of designers and serialization.
            get { return String.Empty; }
        }

        /// <summary>
        /// Get the api type for te host session, always StandardWinHllapi
        /// </summary>
        [Browsable(false)]
        public override ApiType ApiType
        {
            get { return ApiType.StandardWinHllapi; }
        }

        /// <summary>
        /// Indicates if the session id is assigned dynamically at runtime, 
        /// given the range established on this instance
        /// </summary>
        [Browsable(true)]
        [MemberVisibility(MemberVisibilityLevel.Feature)]
        [Description("Indicates if session ID is dynamically assigned at runtime from the range specified in DynamicSessionMinimumID -> DynamicSessionMaximumID")]
        [Category("Automation Broker")]
        [DefaultValue(false)]
        public bool DynamicSessionBinding
        {
            // Read by GetSessionID and FreeSessionID; with false, the configured SessionID is used
            // and nothing is reserved or freed.
            get { return this.mDynamicSessionBinding; }
            set { this.mDynamicSessionBinding = value; }
        }

        /// <summary>
        /// Specifies the minimum session ID to be assigned at runtime if DynamicSessionBinding is set to true
        /// </summary>
        [Browsable(true)]
        [MemberVisibility(MemberVisibilityLevel.Feature)]
        [Description("Specifies the minimum session ID used when determining available session IDs for dynamic assignment")]
        [Category("Automation Broker")]
        [DefaultValue(HostSessionId.None)]
        public HostSessionId DynamicSessionMinimumID
        {
            // Together with DynamicSessionMaximumID this is cast to int and passed unchanged to
            // RequestSessionReservation; nothing here compares the two bounds.
            get { return this.mDynamicSessionMinimumID; }
            set { this.mDynamicSessionMinimumID = value; }
        }

        /// <summary>
        /// Specifies the maximum session ID to be assigned at runtime if DynamicSessionBinding is set to true
        /// </summary>
        [Browsable(true)]
        [MemberVisibility(MemberVisibilityLevel.Feature)]
        [Description("Specifies the maximum session ID used when determining available session IDs for dynamic assignment")]
        [Category("Automation Broker")]
        [DefaultValue(HostSessionId.None)]
        public HostSessionId DynamicSessionMaximumID
        {
            get { return this.mDynamicSessionMaximumID; }
            set { this.mDynamicSessionMaximumID = value; }
        }

        /// <summary>
        /// Gets or sets the id if the reflection session dynamically assigned at runtime from pool of available IDs
        /// </summary>
        [Browsable(false)] // hiding this property from rule inspector client as it is not settable by users
        [MemberVisibility(MemberVisibilityLevel.Feature)]
        [Description("The session ID dynamically determined at runtime from pool of available session IDs")]
        [Category("Automation Broker")]
        [DefaultValue(HostSessionId.None)]
        [ReadOnly(true)]
        public HostSessionId DynamicSessionID
        {
            // Written by GetSessionID after a reservation and read by FreeSessionID; it is not
            // reset after the id is freed.
            get { return this.mDynamicSessionID; }
            set { this.mDynamicSessionID = value; }
        }
        #endregion

        #region Methods
        protected override NativeSession CreateSession()
        {
            // The id is resolved first, so with binding on a new reservation is requested every
            // time a session is created.
            var sessionId = GetSessionID();
            var session = new EXTRAWinHllapiSession(sessionId, this);
            // The session takes the adapter's ShowWinhllapiHostWindow value as it is at creation
            // time.
            session.ShowWinhllapiHostWindow = ShowWinhllapiHostWindow;

            return session;
        }

        public override bool ValidateProperties(out string errors)
        {
            return base.ValidateProperties(false, out errors);
        }

        /// <summary>
        /// Build Show functionality so that it is controlled by the 
        /// Visible property instead of the hWnd
        /// </summary>
        public override void Show()
        {
            // A nonzero Hwnd lets the base show the window; EXTRAWinHllapiSession computes Hwnd on
            // each read from the COM helper with a WinHllapi fallback.
            if (mSession != null && mSession.Hwnd != IntPtr.Zero)
                base.Show();
            else
            {
                // Without a window handle the session's Visible property is set instead; a null
                // session or a session of another type leaves nothing to do.
                var reflectSession = mSession as EXTRAWinHllapiSession;
                if (reflectSession != null)
                    reflectSession.Visible = true;
            }
        }

        /// <summary>
        /// Build Hide functionality so that it is controlled by the 
        /// Visible property instead of the hWnd
        /// </summary>
        public override void Hide()
        {
            if (mSession != null && mSession.Hwnd != IntPtr.Zero)
                base.Hide();
            else
            {
                var reflectSession = mSession as EXTRAWinHllapiSession;
                if (reflectSession != null)
                    reflectSession.Visible = false;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Web)]
        public override void Stop()
        {
            try
            {
                // The id is released before the base stops; any exception from either call is
                // swallowed, and if FreeSessionID throws, base.Stop is not reached.
                FreeSessionID();
                base.Stop();
            }
            catch
            { }
        }

        /// <summary>
        /// Gets the id of the session to either the SessionID or the DynamicSessionID
        /// </summary>
        /// <returns></returns>
        private HostSessionId GetSessionID()
        {
            HostSessionId sessionId = SessionID;
            // Reservation needs all three: binding enabled, a Site to get the service from, and
            // not design mode; in any other case the configured SessionID is returned.
            if (this.mDynamicSessionBinding && this.Site != null && !this.Site.DesignMode)
            {
                Diagnostic.TraceVerbose(Diagnostics.TraceCategory.AUTOMATION_BROKER, "Using dynamic session binding on WinHllapi adapter");
                // Stored for FreeSessionID; if the site offers no such service the field is null
                // and the configured SessionID is returned.
                mSessionManagementService = this.Site.GetService(typeof(IDynamicSessionManagementService)) as IDynamicSessionManagementService;
                if (mSessionManagementService != null)
                {
                    int session = (int)base.SessionID;
                    int minimum = (int)DynamicSessionMinimumID;
                    int maximum = (int)DynamicSessionMaximumID;

                    // The returned int is cast straight to HostSessionId and also kept in
                    // DynamicSessionID, so Stop frees the same id that was handed out.
                    int handle = mSessionManagementService.RequestSessionReservation(session, minimum, maximum);
                    Diagnostic.TraceVerbose(Diagnostics.TraceCategory.AUTOMATION_BROKER, $"Obtained dynamic sessions id {handle}");
                    sessionId = (HostSessionId)handle;
                    DynamicSessionID = sessionId;

                }
            }

            return sessionId;
        }

        /// <summary>
        /// Frees the session id if DynamicSessionBinding is specified
        /// </summary>
        private void FreeSessionID()
        {
            // Returns early when binding is off, so nothing is logged or freed.
            if (!DynamicSessionBinding) return;
            Diagnostic.TraceVerbose(Diagnostics.TraceCategory.AUTOMATION_BROKER, "Freeing session ID binding on WinHllapi adapter");
            // The service field is set only by GetSessionID, so an adapter that never reserved
            // through the service frees nothing.
            if (this.Site != null && !this.Site.DesignMode && mSessionManagementService != null)
            {
                int id = (int)DynamicSessionID;
                mSessionManagementService.FreeSessionReservation(id);
                Diagnostic.TraceVerbose(Diagnostics.TraceCategory.AUTOMATION_BROKER, $"Freed session ID {id}");
            }
        }

        #region Data members
        protected bool mDynamicSessionBinding;
        protected HostSessionId mDynamicSessionID;
        protected HostSessionId mDynamicSessionMinimumID;
        protected HostSessionId mDynamicSessionMaximumID;
        /// <summary>
        /// Cached by GetSessionID; null until a reservation is attempted with a site that provides
        /// the service.
        /// </summary>
        private IDynamicSessionManagementService mSessionManagementService;
        #endregion
        #endregion
    }
}
