/*
 * A user control, registered through its Service attribute for the studio tab container, that only
 * loads its XAML layout.
 */
using System.Diagnostics.CodeAnalysis;
using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.ProjectAnalysis.UI
{
    [ExcludeFromCodeCoverage]
    [Service(typeof(AnalysisControl), ServiceType.Ui, SupportedContainers.StudioTabControl)]
    public partial class AnalysisControl : TorrovioUserControl
    {
        public AnalysisControl()
        {
            // Builds the child elements declared in the paired XAML file; without this call the
            // control renders empty.
            InitializeComponent();            
        }        
    }
}
