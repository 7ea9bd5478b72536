using Torrovio.Core.UI.Controls;

namespace Torrovio.Studio.UI.Editors.UI.Views
{
    /// <summary>
    /// Interaction logic for DropDownEditorView.xaml
    /// </summary>
    public partial class DropDownEditorView : EditorViewControl
    {
        /// <summary>
        /// Initializes an instance of the <see cref="DropDownEditorView"/>
        /// </summary>
        public DropDownEditorView()
        {
            // The XAML shows either the combo or the text box, switched by
            // StandardValuesVisibility.
            InitializeComponent();
        }
    }
}
