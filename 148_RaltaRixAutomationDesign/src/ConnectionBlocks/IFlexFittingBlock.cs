/*
 * A standard connection block that can append a new fitting on demand.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IFlexFittingBlock : IStandardConnectionBlock
    {
        IFittingBlock AddNewFitting();
    }
}
