/*
 * A standard connection block whose one extra operation returns a new IWaitForEventBlock.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IEventBlock : IStandardConnectionBlock
    {
        /// <summary>
        /// Makes a placeholder block (typically WaitForEvent block).
        /// </summary>
        IWaitForEventBlock MakeWaitForEvent();
    }
}
