/*
 * Holds a TestExplorerItemModel in MemberModel, which binds two-way by default. Descendants such
 * as TestInitializerBehavior bind to this property.
 */
using System.Windows;
using Torrovio.Core.UI.Controls;
using Torrovio.Testing.Design.Models;

namespace Torrovio.Testing.Design.UI.Controls
{
    public class TestExplorerMemberControl : TorrovioUserControl
    {
        public static readonly DependencyProperty MemberModelProperty =
            DependencyProperty.Register(nameof(MemberModel), typeof(TestExplorerItemModel), typeof(TestExplorerMemberControl),
                new FrameworkPropertyMetadata(default(TestExplorerItemModel), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public TestExplorerItemModel MemberModel
        {
            get => (TestExplorerItemModel)GetValue(MemberModelProperty);
            set => SetValue(MemberModelProperty, value);
        }

        public TestExplorerMemberControl()
        {
            // Applies the style keyed by this type as a dynamic resource. The style is looked up
            // in the element's resources at runtime and updated if that resource changes.
            SetResourceReference(StyleProperty, typeof(TestExplorerMemberControl));
        }
    }
}
