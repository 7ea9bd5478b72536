using System;
using System.Windows;
using System.Windows.Data;

using Torrovio.Core.UI.Controls;
using Torrovio.Studio.UI.Controls;

namespace Torrovio.Studio.UI.Editors.UI.Views
{
    /// <summary>
    /// Interaction logic for PickTypeEditorView.xaml
    /// </summary>
    public partial class PickTypeEditorView : EditorViewControl
    {
        public Type FilterType
        {
            get { return (Type)GetValue(FilterTypeProperty); }
            set { SetValue(FilterTypeProperty, value); }
        }

        public static readonly DependencyProperty FilterTypeProperty =
                DependencyProperty.Register("FilterType", typeof(Type), typeof(PickTypeEditorView), null);

        /// <summary>
        /// Initializes an instance of the <see cref="PickTypeEditorView"/>
        /// </summary>
        public PickTypeEditorView()
        {
            InitializeComponent();
            // The source is the DataContext, rebound when it is inherited or changes.
            // OneWayToSource sends FilterType from the view to the view model only.
            SetBinding(FilterTypeProperty, new Binding()
            {
                Path = new System.Windows.PropertyPath("FilterType"),
                Mode = BindingMode.OneWayToSource
            });
        }
    }
}
