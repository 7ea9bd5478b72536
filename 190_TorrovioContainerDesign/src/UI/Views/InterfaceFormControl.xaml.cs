/*
 * Subclass of InterfaceMemberControl with no logic of its own apart from loading its markup.
 */
using Torrovio.Container.Design.UI.Controls;

namespace Torrovio.Container.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for InterfaceFormControl.xaml
    /// </summary>
    public partial class InterfaceFormControl : InterfaceMemberControl
    {
        public InterfaceFormControl()
        {
            // Builds the elements declared in the markup.
            InitializeComponent();
        }
    }
}
