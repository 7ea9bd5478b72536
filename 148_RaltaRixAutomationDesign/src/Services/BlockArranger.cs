/*
 * Arranges the blocks of an automation designer. It casts the designer to
 * AutomationDesignerControl, runs a fresh AutomationDesignerArrangeProvider over it, and then
 * restores the control's size. A null designer throws ArgumentNullException.
 */
namespace RaltaRix.Automation.Design.Services
{
    using RaltaRix.Design;
    using Torrovio.RaltaRix;
    using System;
    using System.Diagnostics.CodeAnalysis;

    [ ExcludeFromCodeCoverage() ]
    [ Service(typeof(IBlockArranger), ServiceType.Shared, SupportedContainers.Design | SupportedContainers.Studio) ]
	public class BlockArranger : IBlockArranger
	{
        public void ArrangeBlocks(IAutomationDesigner designer)
		{
            if (designer == null)
            {
                throw new ArgumentNullException("designer");
            }

            // A direct cast, so a designer of any other implementation throws
            // InvalidCastException.
            AutomationDesignerControl designerControl = (AutomationDesignerControl)designer;
            AutomationDesignerArrangeProvider arrangeProvider = new AutomationDesignerArrangeProvider(designerControl);
            arrangeProvider.ArrangeBlocks();
            designerControl.RestoreSize();
	    }
	}
}
