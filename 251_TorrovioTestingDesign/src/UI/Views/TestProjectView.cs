/*
 * Defines a test explorer member view whose layout comes from its generated partial class.
 */
namespace Torrovio.Testing.Design.UI.Views;

using Torrovio.Testing.Design.UI.Controls;
using System.Windows.Controls;

/// <summary>
/// The view of the AUT Overview Tree Node.
/// </summary>
public partial class TestProjectView : TestExplorerMemberControl
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TestProjectView" /> class.
    /// </summary>
    public TestProjectView()
    {
        // Runs in the constructor so the generated child elements exist once construction ends.
        this.InitializeComponent();
    }
}
