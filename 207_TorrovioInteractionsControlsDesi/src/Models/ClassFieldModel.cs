/*
 * Pairs a ClassField with a checked flag for binding, and each assignment to IsChecked raises a
 * change notification, even when the value is unchanged.
 */
using Torrovio.RaltaRix;

using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Interactions.Controls.Design.Models
{
    public class ClassFieldModel : ModelBindableBase
    {
        #region Constructors

        public ClassFieldModel()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the class field.
        /// </summary>
        public ClassField ClassField { get; set; }

        /// <summary>
        /// Gets or sets the is checked value.
        /// </summary>
        /// <value>The is checked.</value>
        public bool IsChecked
        {
            get { return mIsChecked; }
            set
            {
                mIsChecked = value;
                // ClassField raises no notification, so a bound view learns only about IsChecked
                // changes.
                RaisePropertyChanged("IsChecked");
            }
        }

        #endregion

        #region Local Members
        bool mIsChecked;
        #endregion
    }
}
