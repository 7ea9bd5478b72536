/*
 * Base for vendor WinHLLAPI adapters. It always reports extended-function support and adds a
 * session name that must be non-blank before validation passes. Validation runs the session check
 * first and then defers to the base adapter's checks. An overload lets callers skip the session
 * check, for example before a session name is known.
 */
using System;
using RaltaRix.TypeManagement;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Drawing.Design;

namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
    /// <summary>
    /// A <see cref="VendorSpecificWinHllapiAdapter"/> is a <see cref="WinHllapiAdapter"/> that
    /// represents a specific vendor implementation of the WinHLLAPI specification.
    /// </summary>
    public abstract class VendorSpecificWinHllapiAdapter : WinHllapiAdapter
    {
        /// <summary>
        /// Provides internal storage for the <see cref="SessionName"/> property.
        /// </summary>
        protected string mSessionName;

        /// <summary>
        /// Defines a class specific constructor.
        /// </summary>
        public VendorSpecificWinHllapiAdapter()
            : base()
        {
            // Setting the field here makes the read-only UseExtendedFunctions override report true
            // from construction onward.
            mUseExtendedFunctions = true;
        }

        /// <summary>
        /// Overridden to no-op as <see cref="VendorSpecificWinHllapiAdapter"/>
        /// adapters all support extended functions.
        /// </summary>
        /// <remarks>To ensure compatibility with many third party adapters
        /// this property will no-op.</remarks>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public override bool UseExtendedFunctions
        {
            get
            {
                return this.mUseExtendedFunctions;
            }
        }

        /// <summary>
        /// Provides the session name used to attach to a session.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Editor(typeof(FileNameEditor), typeof(UITypeEditor))]
        public virtual string SessionName
        {
            get { return mSessionName; }
            set { mSessionName = value; }
        }

        /// <summary>
        /// Defines an overload of this operation to allow for property
        /// validation without session name checking.
        /// </summary>
        public virtual bool ValidateProperties(bool checkSession, out string errors)
        {
            // With checkSession false this goes straight to the base validation, skipping the
            // SessionName test in this class's override. With true it goes through that override.
            if (checkSession)
            {
                return this.ValidateProperties(out errors);
            }
            return base.ValidateProperties(out errors);
        }

        /// <summary>
        /// Overridden to ensure that a <see cref="SessionName"/> is provided.
        /// </summary>
        public override bool ValidateProperties(out string errors)
        {
            errors = string.Empty;
            // Trim means a whitespace-only name such as "   " becomes empty and fails, just like
            // null or an empty string.
            if (mSessionName == null || mSessionName.Trim() == string.Empty)
            {
                errors = "SessionName cannot be blank";
                // Returns without running base validation, so only the session error is reported.
                return false;
            }
            // Base validation overwrites errors, so its result decides the outcome once the
            // session name is present.
            return base.ValidateProperties(out errors);
        }
    }
}
