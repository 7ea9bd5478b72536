/*
 * Exposes facts about the Windows account the code runs as. Plain properties come from a
 * WindowsIdentity captured on first use, and group checks go through a WindowsPrincipal built from
 * that identity. Both objects are cached, so later changes in the thread's identity, such as
 * impersonation starting or ending, are not reflected until Dispose resets them.
 */
using System.ComponentModel;
using System.Drawing;
using System.Security.Principal;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Services;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls
{
    [ToolboxBitmap(typeof(CurrentUser), "CurrentUser.ico")]
    [System.ComponentModel.ToolboxItemFilter("RaltaRix.Automation.Automator", System.ComponentModel.ToolboxItemFilterType.Require)]
    public class CurrentUser : Component
    {
        private WindowsIdentity mIdentity;
        private WindowsPrincipal mPrincipal;

        #region Public Properties

        /// <summary>
        /// Captured once on first access. WindowsIdentity.GetCurrent reflects the impersonated
        /// account if the thread is impersonating at that moment.
        /// </summary>
        protected WindowsIdentity Identity
        {
            get
            {
                if (mIdentity == null)
                    mIdentity = WindowsIdentity.GetCurrent();

                return mIdentity;
            }
        }

        /// <summary>
        /// Built from the cached Identity, so the first group check also captures the identity if
        /// no property has been read yet.
        /// </summary>
        protected WindowsPrincipal Principal
        {
            get
            {
                if (mPrincipal == null)
                    mPrincipal = new WindowsPrincipal(this.Identity);

                return mPrincipal;
            }
        }

        [Description("Gets the type of authentication used to identify the user.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public string AuthenticationType
        {
            get
            {
                return this.Identity.AuthenticationType;
            }
        }

        [Description("Gets a value indicating whether the user account is identified as an anonymous account by the system.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public bool IsAnonymous
        {
            get
            {
                return this.Identity.IsAnonymous;
            }
        }

        [Description("Gets a value indicating whether the user has been authenticated by the system.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public bool IsAuthenticated
        {
            get
            {
                return this.Identity.IsAuthenticated;
            }
        }

        [Description("Gets a value indicating whether the user account is identified as a Guest account by the system.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public bool IsGuest
        {
            get
            {
                return this.Identity.IsGuest;
            }
        }

        [Description("Gets a value indicating whether the user account is identified as a System account by the system.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public bool IsSystem
        {
            get
            {
                return this.Identity.IsSystem;
            }
        }

        [Description("Gets the user's logon name.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public string Name
        {
            get
            {
                return this.Identity.Name;
            }
        }
        #endregion Public Properties

        /// <summary>
        /// Determines whether the user belongs to the group with the specified name.
        /// </summary>
        /// <param name="role">The name of the group to check</param>
        /// <returns>True if the user belongs to the specified  group, otherwise false.</returns>
        [Description("Determines whether the user belongs to the group with the specified name.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public bool IsInRole(string role)
        {
            // Role names are matched against the groups in the captured token, for example
            // "BUILTIN\Administrators" or "DOMAIN\Group".
            return Principal.IsInRole(role);
        }

        /// <summary>
        /// Determines whether the user belongs to the group with the specified WindowsBuiltInRole.
        /// </summary>
        /// <param name="role">The WindowBuiltInRole to check</param>
        /// <returns>True if the user belongs to the specified group, otherwise false.</returns>
        [Description("Determines whether the user belongs to the group with the specified WindowsBuiltInRole.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public bool IsInRole(WindowsBuiltInRole role)
        {
            // Built-in roles are matched by well-known SID, so this works whatever language the
            // group names are in.
            return this.Principal.IsInRole(role);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.mIdentity != null)
                {
                    // The identity holds a token handle and is disposed. Resetting both fields
                    // means any later access captures a fresh identity.
                    this.mIdentity.Dispose();
                    this.mIdentity = null;
                }

                if (this.mPrincipal != null)
                {
                    // WindowsPrincipal has nothing to dispose, so only the reference is dropped.
                    this.mPrincipal = null;
                }
            }
            base.Dispose(disposing);
        }
    }
}
