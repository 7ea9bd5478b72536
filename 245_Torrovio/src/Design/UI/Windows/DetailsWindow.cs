using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Design.UI.Windows
{
    /// <summary>
    /// The dialog that shows a block of details (the error details of a run: timestamp, message, stack trace) as
    /// read-only text the user can select and copy. Its arguments are the title and the text.
    /// </summary>
    [Service(typeof(DetailsWindow), ServiceType.Transient, SupportedContainers.DesignRunActiveLink)]
    public class DetailsWindow : TorrovioWindow, IDialogInitializer
    {
        private readonly TextBox mDetails = new TextBox
        {
            IsReadOnly = true,
            TextWrapping = TextWrapping.Wrap,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Height = 300
        };

        public DetailsWindow()
        {
            Width = 600;
            SizeToContent = SizeToContent.Height;
            DataContext = this;

            var close = new Button { Content = "Close", IsCancel = true, IsDefault = true, Width = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(mDetails);
            panel.Children.Add(close);
            Content = panel;
        }

        /// <summary>
        /// The arguments are { title, details text }.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            var values = arguments as object[];
            Title = values?.Length > 0 ? values[0] as string : null;
            mDetails.Text = values?.Length > 1 ? values[1] as string : null;
        }
    }
}
