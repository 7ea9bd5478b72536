/*
 * Exposes a BaseInterfaceItemModel as a dependency property. XAML can then bind a member's model
 * to the control, and bindings default to two-way so edits flow back to the source.
 */
using System.Windows;
using Torrovio.Container.Design.Models;
using Torrovio.Core.UI.Controls;

namespace Torrovio.Container.Design.UI.Controls
{
    public class InterfaceMemberControl : TorrovioUserControl
    {
        public static readonly DependencyProperty MemberModelProperty = DependencyProperty.Register(
            nameof(MemberModel), typeof(BaseInterfaceItemModel), typeof(InterfaceMemberControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public BaseInterfaceItemModel MemberModel
        {
            get { return (BaseInterfaceItemModel)GetValue(MemberModelProperty); }
            set { SetValue(MemberModelProperty, value); }
        }
    }
}
