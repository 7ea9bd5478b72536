/*
 * A TorrovioWindow dialog offered in both the Designer and Studio containers. Callers find it
 * through the RaltaRix ITextMatchRuleEditorWindow contract, named by the alias below, not by its
 * class type.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using RaltaRixTextMatchRuleEditorWindow = global::RaltaRix.Adapters.Design.ITextMatchRuleEditorWindow;

namespace Torrovio.Applications.Design.UI.Windows
{
    [Service(typeof(RaltaRixTextMatchRuleEditorWindow), ServiceType.View, SupportedContainers.Designer | SupportedContainers.Studio)]
    public partial class TextMatchRuleEditorWindow : TorrovioWindow, global::RaltaRix.Adapters.Design.ITextMatchRuleEditorWindow
    {
        public TextMatchRuleEditorWindow()
        {
            // Loads the window content from its XAML.
            this.InitializeComponent();
        }
    }
}
