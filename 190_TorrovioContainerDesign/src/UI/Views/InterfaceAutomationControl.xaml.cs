/*
 * Code-behind that adds nothing to InterfaceMemberControl beyond building the view from its
 * markup.
 */
using Torrovio.Container.Design.UI.Controls;

namespace Torrovio.Container.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for InterfaceAutomationControl.xaml
    /// </summary>
    public partial class InterfaceAutomationControl : InterfaceMemberControl
    {
        public InterfaceAutomationControl()
        {
            // Builds the elements declared in the markup.
            InitializeComponent();
        }
    }
}
