/*
 * An image shape whose tooltip is exactly the ToolTip property, which is null when unset.
 */
using Northwoods.Go;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public class GoImageWithToolTip : GoImage
    {
        public string ToolTip { get; set; }

        public override string GetToolTip(GoView view)
        {
            return ToolTip;
        }
    }
}
