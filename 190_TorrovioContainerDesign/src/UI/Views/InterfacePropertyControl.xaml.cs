/*
 * Code-behind for an InterfaceMemberControl subclass; the constructor only loads the markup.
 */
using Torrovio.Container.Design.UI.Controls;

namespace Torrovio.Container.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for InterfacePropertyControl.xaml
    /// </summary>
    public partial class InterfacePropertyControl : InterfaceMemberControl
    {
        public InterfacePropertyControl()
        {
            // Creates the declared elements so they exist once construction ends.
            InitializeComponent();
        }
    }
}
