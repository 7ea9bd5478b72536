/*
 * Pairs banner content with its severity mode; both are set by the constructor and have private
 * setters.
 */
namespace Torrovio.Studio.Shared.Models
{
    public class BannerModel
    {
        public BannerMode Mode { get; private set; }

        /// <summary>
        /// Typed as object so it can hold a message string or a content control.
        /// </summary>
        public object Content { get; private set; }

        public BannerModel(object content, BannerMode mode)
        {
            this.Content = content;
            this.Mode = mode;
        }
    }
}
