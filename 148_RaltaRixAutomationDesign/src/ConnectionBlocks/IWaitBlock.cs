namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    /// <summary>
    /// A block that waits on the wait handles linked to its fittings (the block of a wait handle provider).
    /// </summary>
    public interface IWaitBlock : IFlexFittingBlock
    {
    }
}
