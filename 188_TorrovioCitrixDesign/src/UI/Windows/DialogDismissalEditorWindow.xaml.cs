/*
 * Code-behind for a XAML window, registered under its own concrete type as a transient Studio
 * service, so each request resolves to a new window.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.RaltaRix;

namespace Torrovio.Citrix.Design.UI.Windows
{
	/// <summary>
	/// Interaction logic for DialogDismissalEditorWindow.xaml
	/// </summary>
	[Service(typeof(DialogDismissalEditorWindow), ServiceType.Transient, SupportedContainers.Studio)]
	public partial class DialogDismissalEditorWindow
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DialogDismissalEditorWindow"/> class.
		/// </summary>
		public DialogDismissalEditorWindow()
		{
			// Loads the window's markup-defined content before the window is used.
			this.InitializeComponent();
		}
	}
}
