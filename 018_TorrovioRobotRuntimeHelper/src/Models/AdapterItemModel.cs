using RaltaRix.Design;

using Torrovio.Core.Shared.ViewModels;

using System.Windows;

namespace Torrovio.RobotRuntimeHelper.Models
{
    /// <summary>
    /// Bindable list entry for an adapter. Name follows DesignComponent and is null while none is
    /// set.
    /// </summary>
    public class AdapterItemModel: ModelBindableBase
    {
        #region Properties

        /// <summary>
        /// Design component associated with the adapter item.
        /// </summary>
        public IDesignComponent DesignComponent { get; set; }

        /// <summary>
        /// Name of the adpater.
        /// </summary>
        public string Name { get => DesignComponent?.Name; }

        /// <summary>
        /// Determines if the adapter is matched against the search criteria.
        /// </summary>
        public bool IsMatched 
        {
            get => mIsMatched;
            set 
            {
                // Only the two derived visibility properties are notified. Hidden keeps the icon's
                // layout space, so a change of match state doesn't shift the row.
                mIsMatched = value;
                RaisePropertyChanged("MatchVisibility");
                RaisePropertyChanged("NoMatchVisibility");
            }
        }

        /// <summary>
        /// Gets visibility of match imaage.
        /// </summary>
        public Visibility MatchVisibility
        {
            get
            {
                if (!IsMatched)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets visibility of nomatch imaage.
        /// </summary>
        public Visibility NoMatchVisibility
        {
            get
            {
                if (!IsMatched)
                {
                    return Visibility.Visible;
                }

                return Visibility.Hidden;
            }
        }

        #endregion Properties

        #region Private Variables

        private bool mIsMatched;

        #endregion Private Variables
    }
}
