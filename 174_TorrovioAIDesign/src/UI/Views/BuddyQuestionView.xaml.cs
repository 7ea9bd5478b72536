/*
 * A second user control with no logic of its own, also listed under its own type for the Workbench
 * container.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.AI.Design.UI.Views
{
    /// <summary>
    /// Interaction logic for BuddyQuestionView.xaml
    /// </summary>
    [Service(typeof(BuddyQuestionView), ServiceType.User, SupportedContainers.Workbench)]
    public partial class BuddyQuestionView : TorrovioUserControl
    {
        public BuddyQuestionView()
        {
            // Builds the content declared in the paired XAML file.
            InitializeComponent();     
        }       
    }
}
