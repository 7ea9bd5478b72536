using System;
using System.Windows;
using System.Windows.Controls;
using RaltaRix;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;

namespace Torrovio.Design.UI.Windows
{
    /// <summary>
    /// Edits the query of a LINQ method (shown by <see cref="Torrovio.Design.Services.LinqEditorService"/> with the
    /// method info and its query method info). Its result is the query text, or null when the dialog is cancelled.
    /// </summary>
    [Service(typeof(LinqEditorWindow), ServiceType.View, SupportedContainers.DevStudio)]
    public class LinqEditorWindow : TorrovioWindow, IDialogResultProvider<string>, IDialogInitializer
    {
        private readonly TextBox mQuery = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, MinHeight = 120, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private readonly TextBlock mMethod = new TextBlock { Margin = new Thickness(0, 0, 0, 4) };

        public LinqEditorWindow()
        {
            Title = "LINQ Editor";
            Width = 600;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContext = this;

            var ok = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 8, 0) };
            ok.Click += (sender, e) => Submit();
            var cancel = new Button { Content = "Cancel", IsCancel = true, Width = 80 };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);

            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(mMethod);
            panel.Children.Add(mQuery);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// The edited query; null until the dialog is closed with OK.
        /// </summary>
        public string Result { get; private set; }

        /// <summary>
        /// Takes the method info and the query method info (an object array of the two) and shows the query to edit.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            if (!(arguments is object[] args) || args.Length != 2 || !(args[0] is LinqMethodInfo methodInfo))
            {
                throw new ArgumentException($"Expected argument of {typeof(object[])} type holding a {typeof(LinqMethodInfo)} and a {typeof(ILinqQueryMethodInfo)}.");
            }

            var queryMethodInfo = args[1] as ILinqQueryMethodInfo;
            mMethod.Text = methodInfo.QueryMethod;
            mQuery.Text = queryMethodInfo?.QueryString ?? methodInfo.Query;
        }

        /// <summary>
        /// Keeps the edited query as the result and closes the dialog.
        /// </summary>
        protected internal void Submit()
        {
            Result = mQuery.Text;
            Close();
        }
    }
}
