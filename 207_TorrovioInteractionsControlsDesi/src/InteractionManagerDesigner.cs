using System.ComponentModel.Design;

namespace Torrovio.Interactions.Controls.Design
{
    /// <summary>
    /// Designer of an interaction dictionary (the interaction manager) on its automation's design surface.
    /// </summary>
    public class InteractionManagerDesigner : ComponentDesigner
    {
    }
}
