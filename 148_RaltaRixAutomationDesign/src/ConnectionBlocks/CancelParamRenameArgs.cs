/*
 * Event arguments that carry a proposed parameter rename, which a handler can refuse through the
 * inherited Cancel flag. The reflected parameter and both names are fixed at construction and are
 * exposed read-only.
 */
using System.Reflection;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class CancelParamRenameArgs: System.ComponentModel.CancelEventArgs
    {
        #region Constructor
        /// <summary>
        /// Constructor for the CancelParamRenameArgs.
        /// </summary>
        /// <param name="paramInfo">The ParameterInfo of the parameter being renamed.</param>
        /// <param name="oldName">The old name of the parameter.</param>
        /// <param name="newName">The new parameter name.</param>
        /// <param name="cancel">False allows the parameter to be renamed and True cancels the rename.</param>
        public CancelParamRenameArgs(ParameterInfo paramInfo, string oldName, string newName, bool cancel) : base(cancel)
        {
            // The three values are captured only here and have no setters, so a handler can read
            // the proposed rename but can act on it only through Cancel.
            mParameterInfo = paramInfo;
            mOldName = oldName;
            mNewName = newName;
            // Cancel starts as the caller's value, and a handler that sets it to true asks the
            // raiser to drop the rename.
            Cancel = cancel;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns the ParameterInfo object for the parameter that was renamed.
        /// </summary>
        public ParameterInfo ParameterInfo { get { return mParameterInfo; } }

        /// <summary>
        /// Returns the name of the old parameter name.
        /// </summary>
        public string OldName { get { return mOldName; } }

        /// <summary>
        /// Returns the name of the new parameter name.
        /// </summary>
        public string NewName { get { return mNewName; } }

        #endregion

        #region Private Variables
        /// <summary>
        /// Backing fields, written only by the constructor.
        /// </summary>
        private ParameterInfo mParameterInfo;
        private string mOldName;
        private string mNewName;
        #endregion
    }
}
