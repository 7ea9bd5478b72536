/*
 * Code-behind for a WPF control whose Service attribute marks it as the Studio container's
 * singleton IScriptXmlControl; all layout lives in the paired XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Design.Services;
using Torrovio.Shared;

namespace Torrovio.Scripting.Design.UI.Controls;

[Service(typeof(IScriptXmlControl), ServiceType.Singleton, SupportedContainers.Studio)]
public partial class ScriptXmlControl : IScriptXmlControl
{
    #region Setup

    /// <summary>
    /// InitializeComponent builds the elements declared in the XAML, so they exist only after the
    /// constructor runs.
    /// </summary>
    public ScriptXmlControl() => InitializeComponent();

    #endregion


}
