using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Design.UI.Windows
{
    /// <summary>
    /// Lists the templates (<see cref="ISelectTemplateModelLoaderService"/>) to choose one; shown by
    /// <see cref="TemplateEditorDialogService"/> with a <see cref="SelectTemplateDialogMode"/>. Its result is the
    /// template chosen, or null when the dialog is cancelled.
    /// </summary>
    [Service(typeof(SelectTemplateWindow), ServiceType.View, SupportedContainers.Studio)]
    public class SelectTemplateWindow : TorrovioWindow, IDialogResultProvider<TemplateModel>, IDialogInitializer
    {
        private readonly ListBox mTemplates = new ListBox { MinHeight = 200, DisplayMemberPath = "TemplateModel.Name" };

        public SelectTemplateWindow(ISelectTemplateModelLoaderService templateModelLoaderService)
        {
            Title = "Templates";
            Width = 450;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContext = this;

            mTemplates.ItemsSource = templateModelLoaderService.LoadModels(TemplateItemType.CustomFile).ToList();
            mTemplates.MouseDoubleClick += (sender, e) => Submit();

            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 8, 0) };
            ok.Click += (sender, e) => Submit();
            var cancel = new Button { Content = "Cancel", IsCancel = true, Width = 80 };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(mTemplates);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// What the dialog is opened for.
        /// </summary>
        public SelectTemplateDialogMode Mode { get; private set; }

        /// <summary>
        /// The template chosen; null until the dialog is closed with OK.
        /// </summary>
        public TemplateModel Result { get; private set; }

        /// <summary>
        /// Takes the <see cref="SelectTemplateDialogMode"/>.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            Mode = arguments is SelectTemplateDialogMode mode ? mode : throw new ArgumentException($"Expected argument of {typeof(SelectTemplateDialogMode)} type.");
        }

        /// <summary>
        /// Keeps the chosen template as the result and closes the dialog; nothing happens while none is chosen.
        /// </summary>
        protected internal void Submit()
        {
            if (!(mTemplates.SelectedItem is SelectTemplateItemModel item))
            {
                return;
            }

            Result = item.TemplateModel;
            Close();
        }
    }
}
