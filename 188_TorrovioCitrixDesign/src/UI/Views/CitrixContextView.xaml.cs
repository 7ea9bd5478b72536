/*
 * Code-behind for a XAML view that declares itself, through its attributes, a designer view for
 * the ".pCitrix" file type: a container behaving as a folder, with drag and drop and no unit test
 * support. It is registered under its own type as a transient Studio service.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Core;
using Torrovio.RaltaRix;

namespace Torrovio.Citrix.Design.UI.Views
{
	/// <summary>
	/// Interaction logic for CitrixContextView.xaml
	/// </summary>
	[DesignerView(700u, ".pCitrix", KnownFileType.CitrixContext, IsContainer = true, ContainerBehavesAsFolder = true, SupportsUnitTests = false, DragDropSupport = DragDropSupport.DragAndDrop)]
	[Service(typeof(CitrixContextView), ServiceType.Transient, SupportedContainers.Studio)]
	public partial class CitrixContextView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CitrixContextView"/> class.
		/// </summary>
		public CitrixContextView()
		{
			// Loads the markup-defined element tree, so any later code touching named elements
			// must run after this call.
			this.InitializeComponent();
		}
	}
}
