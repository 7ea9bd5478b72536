namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    /// <summary>
    /// A block that waits for an event of a connectable (made from an event block by <see cref="IEventBlock.MakeWaitForEvent"/>).
    /// </summary>
    public interface IWaitForEventBlock : IStandardConnectionBlock
    {
    }
}
