/*
 * Bindable path entry with a read-only flag. Both setters raise a change notification on every
 * assignment, even when the value does not change.
 */
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Design.Models
{
    public class PathItemModel : BindableBase
    {
        private string mPath;

        private bool mIsReadOnly;

        public string Path
        {
            get => mPath;
            set
            {
                mPath = value;
                RaisePropertyChanged(nameof(Path));
            }
        }

        public bool IsReadOnly
        {
            get => mIsReadOnly;
            set
            {
                mIsReadOnly = value;
                RaisePropertyChanged(nameof(IsReadOnly));
            }
        }
    }
}
