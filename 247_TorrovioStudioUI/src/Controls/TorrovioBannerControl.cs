/*
 * Base user control with a BannerModel dependency property, so the banner's data can be bound or
 * styled from XAML.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Studio.UI.Controls
{
    public class TorrovioBannerControl : TorrovioUserControl
    {
        /// <summary>
        /// No default value or change callback.
        /// </summary>
        public static readonly DependencyProperty BannerModelProperty =
            DependencyProperty.Register(nameof(BannerModel), typeof(BannerModel), typeof(TorrovioBannerControl));

        public BannerModel BannerModel
        {
            get => (BannerModel) GetValue(BannerModelProperty);
            set => SetValue(BannerModelProperty, value);
        }
    }
}
