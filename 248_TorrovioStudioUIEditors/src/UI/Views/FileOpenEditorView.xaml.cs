/*
 * A file-open editor view exposes a string-array FileFilters dependency property and, once loaded,
 * binds it so filters set on the view, for example in XAML, are pushed to the FileFilters property
 * of its DataContext.
 */
using System.Windows;
using System.Windows.Data;

using Torrovio.Core.UI.Controls;

namespace Torrovio.Studio.UI.Editors.UI.Views
{
    /// <summary>
    /// Interaction logic for FileOpenEditorView.xaml
    /// </summary>
    public partial class FileOpenEditorView : EditorViewControl
    {
        public string[] FileFilters
        {
            get { return (string[])GetValue(FileFiltersProperty); }
            set { SetValue(FileFiltersProperty, value); }
        }

        /// <summary>
        /// Registered with no metadata, so FileFilters defaults to null until set.
        /// </summary>
        public static readonly DependencyProperty FileFiltersProperty =
                DependencyProperty.Register("FileFilters", typeof(string[]), typeof(FileOpenEditorView), null);

        /// <summary>
        /// Initializes an instance of the <see cref="FileOpenEditorView"/>
        /// </summary>
        public FileOpenEditorView()
        {
            InitializeComponent();
        }
        protected override void OnLoaded(object sender, RoutedEventArgs e)
        {
            base.OnLoaded(sender, e);

            // Source is the DataContext as it is at load time, so a later DataContext change does
            // not move this binding.
            SetBinding(FileFiltersProperty, new Binding()
            {
                Path = new System.Windows.PropertyPath("FileFilters"),
                Source = DataContext,
                Mode = BindingMode.OneWayToSource
            });
        }
    }
}
