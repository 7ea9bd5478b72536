/*
 * DeployWindow derives from TorrovioWindow, takes every control and layout from its XAML, and is
 * declared through the Service attribute as a transient service for Studio containers. Its
 * constructor does nothing beyond loading that markup.
 */
using Torrovio.Core.UI.Controls;
using Torrovio.Deployment;
using Torrovio.RaltaRix;
using System.Windows;
using Torrovio.Studio.Shared;
using Torrovio.Design;
using System.Windows.Controls;
using Torrovio.Core;
using Microsoft.Win32;
using Torrovio.RaltaRix.Design;
using System.Security;
using Torrovio.Shared;
using Telerik.Licensing;
using Torrovio.Testing.Design;
using Torrovio.Design.Windows;
using System.Windows.Controls.Primitives;
using Torrovio.Scripting;

namespace Torrovio.Deployment.Design.Windows
{
    /// <summary>
    /// Interaction logic for DeployWindow.xaml
    /// </summary>
    [Service(typeof(DeployWindow), ServiceType.Transient, SupportedContainers.Studio)]
    public partial class DeployWindow : TorrovioWindow
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DeployWindow()
        {
            // This loads the window's XAML content. Named elements stay unset until it returns, so
            // any setup added to the constructor must come after this call.
            InitializeComponent();
        }
    }
}
