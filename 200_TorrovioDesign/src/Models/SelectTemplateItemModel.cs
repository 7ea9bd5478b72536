/*
 * Wraps a TemplateModel with bindable default and favorite flags for use in a template list. Each
 * flag setter returns early when the value is unchanged. Otherwise it stores the value and raises
 * change notifications for the flag and for the Can properties derived from it, so dependent
 * bindings update together.
 */
namespace Torrovio.Design.Models
{
    using Torrovio.Core.Shared.ViewModels;
    using Torrovio.Studio.Shared.Models;
    /// <summary>
    /// The SelectTemplateItemModel is used for each item that is contained in the TemplateWindowModel.SelectTemplateItem [Observablecollection property]
    /// </summary>
    /// <seealso cref="ModelBindableBase" />
    public class SelectTemplateItemModel : ModelBindableBase
    {
        private bool mIsDefault;

        private bool mIsFavorite;

        public SelectTemplateItemModel(TemplateModel template)
        {
            TemplateModel = template;
        }

        public TemplateModel TemplateModel { get; }

        /// <summary>
        /// Plain property with no change notification, unlike the two flags.
        /// </summary>
        public TemplateTab ShowTabs { get; set; }

        public bool IsDefault
        {
            get => mIsDefault;
            set
            {
                if (mIsDefault == value)
                {
                    return;
                }

                this.mIsDefault = value;
                RaisePropertyChanged(nameof(IsDefault));
                // CanSetAsDefault is derived from IsDefault, so it must be announced here for
                // bindings to refresh.
                RaisePropertyChanged(nameof(CanSetAsDefault));
            }
        }

        public bool IsFavorite
        {
            get => mIsFavorite;
            set
            {
                if (mIsFavorite == value)
                {
                    return;
                }

                this.mIsFavorite = value;
                RaisePropertyChanged(nameof(IsFavorite));
                RaisePropertyChanged(nameof(CanAddToFavorites));
                // Both favorite properties depend on IsFavorite, so both are announced; exactly
                // one of them is true at any time.
                RaisePropertyChanged(nameof(CanRemoveFromFavorites));
            }
        }

        #region Custom Templates Related

        public bool CanAddToFavorites => !this.IsFavorite;

        public bool CanRemoveFromFavorites => this.IsFavorite;

        public bool CanSetAsDefault => !this.IsDefault;

        #endregion Custom Templates
    }

}
