/*
 * Code-behind for a XAML control that implements ICitrixContextControl and is registered under
 * that interface as a transient Studio service, so callers depend on the interface.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.Citrix.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Citrix.Design.UI.Views
{
	/// <summary>
	/// Interaction logic for CitrixControl.xaml
	/// </summary>
	[Service(typeof(ICitrixContextControl), ServiceType.Transient, SupportedContainers.Studio)]
	public partial class CitrixControl : ICitrixContextControl
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CitrixControl"/> class.
		/// </summary>
		public CitrixControl()
		{
			// Builds the markup's elements; the control's parts exist only after this returns.
			this.InitializeComponent();
		}
	}
}
