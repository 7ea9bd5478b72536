using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;

namespace Torrovio.Design.UI.Windows
{
    /// <summary>
    /// Asks for the name and type of a parameter of a LINQ query (shown by the LINQ condition dialog with the query
    /// model, whether a parameter is edited, and the parameter edited). Its result is the parameter, or null when
    /// the dialog is cancelled.
    /// </summary>
    [Service(typeof(LinqParameterWindow), ServiceType.View, SupportedContainers.Studio)]
    public class LinqParameterWindow : TorrovioWindow, IDialogResultProvider<ControlQueryParameterModel>, IDialogInitializer
    {
        private readonly TextBox mName = new TextBox();
        private readonly ComboBox mType = new ComboBox();
        private readonly TextBlock mError = new TextBlock { Foreground = System.Windows.Media.Brushes.Red, TextWrapping = TextWrapping.Wrap };
        private QueryConditionBuilderModel mQueryModel;
        private ControlQueryParameterModel mEditingParameter;

        public LinqParameterWindow()
        {
            Title = "Parameter";
            Width = 350;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContext = this;

            mType.ItemsSource = Enum.GetValues(typeof(QueryParameterType)).Cast<QueryParameterType>().Where(t => t != QueryParameterType.BrowsedType).ToArray();
            mType.SelectedIndex = 0;

            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 8, 0) };
            ok.Click += (sender, e) => Submit();
            var cancel = new Button { Content = "Cancel", IsCancel = true, Width = 80 };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new Label { Content = "Name" });
            panel.Children.Add(mName);
            panel.Children.Add(new Label { Content = "Type" });
            panel.Children.Add(mType);
            panel.Children.Add(mError);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// The parameter made or edited; null until the dialog is closed with OK.
        /// </summary>
        public ControlQueryParameterModel Result { get; private set; }

        /// <summary>
        /// Takes an object array of the query model, whether a parameter is edited, and the parameter edited.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            if (!(arguments is object[] args) || args.Length != 3 || !(args[0] is QueryConditionBuilderModel queryModel))
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type with a length of 3, the first a {typeof(QueryConditionBuilderModel)}.");
            }

            mQueryModel = queryModel;
            mEditingParameter = args[1] is true ? args[2] as ControlQueryParameterModel : null;
            if (mEditingParameter != null)
            {
                mName.Text = mEditingParameter.Name;
                mType.SelectedItem = mEditingParameter.Type;
            }
        }

        /// <summary>
        /// Keeps the parameter as the result and closes the dialog; a missing name, or one another parameter of
        /// the query has, is shown instead.
        /// </summary>
        protected internal void Submit()
        {
            var name = mName.Text?.Trim();
            if (string.IsNullOrEmpty(name))
            {
                mError.Text = "Enter a parameter name.";
                return;
            }

            if (mQueryModel.Parameters.Any(p => !ReferenceEquals(p, mEditingParameter) && string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                mError.Text = $"A parameter named '{name}' already exists.";
                return;
            }

            var result = mEditingParameter ?? new ControlQueryParameterModel();
            result.Name = name;
            result.Type = (QueryParameterType)mType.SelectedItem;
            Result = result;
            Close();
        }
    }
}
