/*
 * Contract for arranging the blocks held by an automation designer.
 */
namespace RaltaRix.Automation.Design.Services
{
	public interface IBlockArranger
	{
		void ArrangeBlocks(IAutomationDesigner designer);
	}
}
