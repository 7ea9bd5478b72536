using System.ComponentModel.Design;

namespace Torrovio.Interactions.Controls.Design
{
    /// <summary>
    /// Designer of an interaction activity on its automation's design surface.
    /// </summary>
    public class InteractionComponentDesigner : ComponentDesigner
    {
    }
}
