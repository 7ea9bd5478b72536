using VeracodeAttributes;

namespace RaltaRix.TypeManagement
{
    /// <summary>
    /// Influences the default visibility of a managed member attachment.  This can be
    /// either useful when attaching to elements, but may not display as an option through
    /// the enablement API.
    /// </summary>
    [TorrovioVeracode(Severity = TorrovioVeracodeAttribute.TORROVIO_VC_LEVEL_OK_HIGH, Comment = "addressed")]
    public enum MemberVisibilityLevel
    {
        /// <summary>
        /// The default setting.  When attaching, the member will be attached to a property
        /// that will toggle enablement of display of the member; visibility, however, is
        /// <b>on</b> by default.
        /// </summary>
        DefaultOn = 1,

        /// <summary>
        /// When attaching, the member will be attached to a property that will toggle enablement
        /// of display of the member; visibility, however, is <b>off</b> by default.
        /// </summary>
        DefaultOff = 2,

        /// <summary>
        /// Forces the member to be always hidden, even if the inspector is configured to display
        /// otherwise hidden members.
        /// </summary>
        AlwaysHidden = 3
    }
}
