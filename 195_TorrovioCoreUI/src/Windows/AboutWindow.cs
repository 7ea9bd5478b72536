using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.Shared.Services;

namespace Torrovio.Core.UI.Windows
{
    /// <summary>
    /// The About box of the runtime and the studio: the running product's name and version.
    /// </summary>
    public class AboutWindow : Window
    {
        public AboutWindow(IApplicationInformation applicationInformation)
        {
            Title = "About " + applicationInformation.ProductName;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = new TextBlock
            {
                Margin = new Thickness(16),
                Text = applicationInformation.ProductName + "\r\nVersion " + applicationInformation.ProductVersion
            };
        }
    }
}
