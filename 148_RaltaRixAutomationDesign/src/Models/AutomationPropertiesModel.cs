/*
 * Holds a document's view scale and position as settable properties.
 */
namespace RaltaRix.Automation.Design.Models
{
    using System.Drawing;

    public class AutomationPropertiesModel
    {
        public float DocScale { get; set; }
        public PointF DocPosition { get; set; }
    }
}
