using Torrovio.Core.UI.Controls;

namespace Torrovio.Studio.UI.Editors.UI.Views
{
    /// <summary>
    /// Interaction logic for PreviewEditorView.xaml
    /// </summary>
    public partial class PreviewEditorView : EditorViewControl
    {
        /// <summary>
        /// Initializes an instance of the <see cref="PreviewEditorView"/>
        /// </summary>
        public PreviewEditorView()
        {
            // The drop and browse buttons both run DropDownCommand; only one is visible.
            InitializeComponent();
        }
    }
}
