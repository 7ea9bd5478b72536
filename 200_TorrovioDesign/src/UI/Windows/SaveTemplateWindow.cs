using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Design.UI.Windows
{
    /// <summary>
    /// Saves a workspace file as a template (shown by <see cref="TemplateEditorService"/> with the file's
    /// <see cref="FileInformation"/>): asks for the template's name, comment and save location, and saves it
    /// through <see cref="IAutomationTemplateSerializer"/>. Its result is true once the template is saved.
    /// </summary>
    [Service(typeof(SaveTemplateWindow), ServiceType.View, SupportedContainers.Studio)]
    public class SaveTemplateWindow : TorrovioWindow, IDialogResultProvider<bool>, IDialogInitializer
    {
        private readonly IAutomationTemplateSerializer mTemplateSerializer;
        private readonly TextBox mName = new TextBox();
        private readonly TextBox mComment = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 60 };
        private readonly ComboBox mLocation = new ComboBox();
        private readonly TextBlock mError = new TextBlock { Foreground = System.Windows.Media.Brushes.Red, TextWrapping = TextWrapping.Wrap };
        private FileInformation mFile;

        public SaveTemplateWindow(IAutomationTemplateSerializer templateSerializer, ITemplateConfigService templateConfigService)
        {
            mTemplateSerializer = templateSerializer;
            Title = "Save as Template";
            Width = 400;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContext = this;

            mLocation.ItemsSource = templateConfigService.GetSaveLocations(TemplateItemType.CustomFile).ToList();
            mLocation.SelectedIndex = 0;

            var save = new Button { Content = "Save", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 8, 0) };
            save.Click += (sender, e) => Save();
            var cancel = new Button { Content = "Cancel", IsCancel = true, Width = 80 };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(save);
            buttons.Children.Add(cancel);

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new Label { Content = "Template name" });
            panel.Children.Add(mName);
            panel.Children.Add(new Label { Content = "Comment" });
            panel.Children.Add(mComment);
            panel.Children.Add(new Label { Content = "Save location" });
            panel.Children.Add(mLocation);
            panel.Children.Add(mError);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// True once the template is saved.
        /// </summary>
        public bool Result { get; private set; }

        /// <summary>
        /// Takes the <see cref="FileInformation"/> of the file to save as a template; its name is the template's first name.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            mFile = arguments as FileInformation ?? throw new ArgumentException($"Expected argument of {typeof(FileInformation)} type.");
            mName.Text = Path.GetFileNameWithoutExtension(mFile.Path);
        }

        /// <summary>
        /// Saves the template and closes the dialog; a missing name or location, or the serializer's error, is shown instead.
        /// </summary>
        protected internal void Save()
        {
            if (string.IsNullOrWhiteSpace(mName.Text) || !(mLocation.SelectedItem is string location))
            {
                mError.Text = "Enter a template name and choose a save location.";
                return;
            }

            Result = mTemplateSerializer.SaveAsTemplate(mFile.Path, location, mName.Text.Trim(), mComment.Text, out string error);
            if (!Result)
            {
                mError.Text = error;
                return;
            }

            Close();
        }
    }
}
