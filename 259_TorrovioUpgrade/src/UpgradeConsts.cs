/*
 * Message prefixes shared by upgraders, placed before action-performed and action-required
 * messages in the errors they report.
 */
namespace Torrovio.Upgrade
{
    public class UpgradeConsts
    {
        #region Constants
        protected internal const string ACTION_PERFORMED_MESSAGE_PREFIX = "Action performed:";
        protected internal const string ACTION_REQUIRED_MESSAGE_PREFIX = "Action required:";
        #endregion
    }
}
