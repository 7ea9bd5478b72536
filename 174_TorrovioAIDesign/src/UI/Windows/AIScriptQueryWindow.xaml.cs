/*
 * Window code-behind that does nothing beyond loading its markup, listed under its own type for
 * the Workbench container.
 */
using Torrovio.AI.Design.Services;
using Torrovio.Core.UI.Controls;
using Torrovio.Core.UI.Utils;
using Torrovio.RaltaRix;
using System.Windows;
using System.Windows.Controls;


namespace Torrovio.AI.Design.UI.Windows
{    
    [Service(typeof(AIScriptQueryWindow), ServiceType.User, SupportedContainers.Workbench)]
    public partial class AIScriptQueryWindow : TorrovioWindow
    {
        public AIScriptQueryWindow()
        {
            // Builds the window's markup-defined content.
            InitializeComponent();
        }             
    }
}
