using Torrovio.Core.UI.Controls;

namespace Torrovio.Autopilot.Design.Views
{
    /// <summary>
    /// The Update automation context action: the change asked of the selected blocks (its view model is
    /// UpdateAutomationContextActionViewModel); ContextActionCapabilityControlProvider finds it by its attribute.
    /// </summary>
    [ContextActionControl(ContextActionCapability.UpdateAutomation)]
    public partial class UpdateAutomationContextActionControl : TorrovioUserControl
    {
        public UpdateAutomationContextActionControl()
        {
            InitializeComponent();
        }
    }
}
