using RaltaRix.Automation.Design.Designers;
namespace RaltaRix.Automation.Design.Services
{
	public interface IBlockArranger
	{
		void ArrangeBlocks(IAutomationDesigner designer);
	}
}
