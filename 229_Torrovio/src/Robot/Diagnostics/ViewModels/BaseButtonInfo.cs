/*
 * Common base for navigation bar buttons. Subclasses supply the label, short label and image. This
 * class holds the selection flag that NavigationViewModel toggles.
 */
namespace Torrovio.Robot.Diagnostics.ViewModels
{
   using Torrovio.Diagnostics.Common;

   public abstract class BaseButtonInfo : BaseNotifyPropertyChanged, INavButtonInfo
   {
        private bool mIsMenuSelected;
        #region Properties
        public abstract string Name { get; }

        public abstract string ShortName { get; }

        public abstract string ImageSource { get; }

        public bool IsMenuSelected
        {
            get => mIsMenuSelected;
            // The change notification is raised on every assignment, even when the value is
            // unchanged.
            set
            {
                mIsMenuSelected = value;
                RaisePropertyChanged(nameof(IsMenuSelected));
            }
        }
        #endregion
   }
}
