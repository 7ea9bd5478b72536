/*
 * Code-behind for a user control that adds no logic of its own; its content comes entirely from
 * its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;

using Torrovio.Core.UI.Controls;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.ViewModels;
using Torrovio.ProjectAnalysis.UI.Windows;

namespace Torrovio.ProjectAnalysis.UI.Views
{
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	[Service(typeof(AnalysisControl), ServiceType.Transient, SupportedContainers.Studio)]
	public partial class AnalysisControl : TorrovioUserControl
	{
		#region methods
		public AnalysisControl()
		{
			// Loads the markup; named elements stay null until this call runs.
			InitializeComponent();
		}
		#endregion
	}
}
