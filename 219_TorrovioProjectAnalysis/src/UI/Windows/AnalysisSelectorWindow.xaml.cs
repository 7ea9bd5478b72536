/*
 * Code-behind for a window, marked transient for the Studio container, whose content is defined
 * entirely by its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

using Torrovio.RaltaRix;
using Torrovio.Core.UI.Controls;
using Torrovio.ProjectAnalysis.ViewModels;
using Torrovio.ProjectAnalysis.UI.Views;

namespace Torrovio.ProjectAnalysis.UI.Windows
{
	[Service(typeof(AnalysisSelectorWindow), ServiceType.Transient, SupportedContainers.Studio)]
	public partial class AnalysisSelectorWindow : TorrovioWindow
	{
		#region methods
		public AnalysisSelectorWindow()
		{
			// Builds the window's element tree from its markup.
			InitializeComponent();
		}
		#endregion
	}
}
