using System;
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Windows
{
    /// <summary>
    /// The dialog that edits a version (the project's next deployment version, from the property grid's
    /// ProjectVersionEditor). Its arguments are the title and the current version; its result is the version
    /// typed, or null when it is cancelled. OK keeps the window open while the text is no version.
    /// </summary>
    [Service(typeof(VersionWindow), ServiceType.Transient, SupportedContainers.Studio)]
    public class VersionWindow : TorrovioWindow, IDialogInitializer, IDialogResultProvider<Version>
    {
        private readonly TextBox mVersion = new TextBox();
        private readonly TextBlock mError = new TextBlock { Foreground = System.Windows.Media.Brushes.Red, TextWrapping = TextWrapping.Wrap };

        public VersionWindow()
        {
            Width = 300;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContext = this;

            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 8, 0) };
            ok.Click += (sender, e) => Accept();
            var cancel = new Button { Content = "Cancel", IsCancel = true, Width = 80 };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new Label { Content = "Version" });
            panel.Children.Add(mVersion);
            panel.Children.Add(mError);
            panel.Children.Add(buttons);
            Content = panel;
        }

        public Version Result { get; private set; }

        /// <summary>
        /// The arguments are { title, current version }; the version may be null.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            var values = arguments as object[];
            Title = values?.Length > 0 ? values[0] as string : null;
            mVersion.Text = (values?.Length > 1 ? values[1] as Version : null)?.ToString() ?? string.Empty;
        }

        private void Accept()
        {
            if (!Version.TryParse(mVersion.Text.Trim(), out Version version))
            {
                mError.Text = "Enter a version such as 1.0.0.0.";
                return;
            }

            Result = version;
            Close();
        }
    }
}
