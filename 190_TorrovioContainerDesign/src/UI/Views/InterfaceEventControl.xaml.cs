/*
 * Code-behind for an InterfaceMemberControl subclass whose only work is loading its markup.
 */
using Torrovio.Container.Design.UI.Controls;

namespace Torrovio.Container.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for InterfaceEventControl.xaml
    /// </summary>
    public partial class InterfaceEventControl : InterfaceMemberControl
    {
        public InterfaceEventControl()
        {
            // Creates the declared elements so they exist once construction ends.
            InitializeComponent();
        }
    }
}
