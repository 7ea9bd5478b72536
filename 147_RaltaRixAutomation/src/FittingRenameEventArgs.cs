
namespace RaltaRix.Automation
{
    /// <summary>
    /// Fitting Rename event arguments that are provide old and new new name 'NOTE' oldName and newName may be same. you need to determine that
    /// </summary>
    /// 
    public class FittingRenameEventArgs : FittingEventArgs
    {
        private string mOldName;
        private string mNewName;

        /// <summary>
        /// Both names are stored exactly as passed, with no null check; compare them before
        /// treating the event as a real rename.
        /// </summary>
        public FittingRenameEventArgs(BaseFitting fitting, string oldName, string newName)
            : base(fitting)
        {
            this.mOldName = oldName;
            this.mNewName = newName;
        }

        public string OldName
        {
            get { return this.mOldName; }
        }

        public string NewName
        {
            get { return this.mNewName; }
        }
    }
}
