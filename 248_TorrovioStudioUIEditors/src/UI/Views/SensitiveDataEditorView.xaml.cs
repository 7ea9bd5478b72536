using System.Windows.Controls;

using Torrovio.Core.UI.Controls;
using Torrovio.Studio.UI.Editors.ViewModels;

namespace Torrovio.Studio.UI.Editors.UI.Views
{
    /// <summary>
    /// Interaction logic for SensitiveDataEditorView.xaml
    /// </summary>
    public partial class SensitiveDataEditorView : EditorViewControl
    {
        /// <summary>
        /// Initializes an instance of the <see cref="SensitiveDataEditorView"/>
        /// </summary>
        public SensitiveDataEditorView()
        {
            // When read-only, the XAML swaps the text box for a one-way text block showing the
            // same Value.
            InitializeComponent();
        }
    }
}
