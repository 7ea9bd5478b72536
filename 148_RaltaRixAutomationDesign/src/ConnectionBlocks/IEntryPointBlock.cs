/*
 * Entry-point form of the entry/exit block, adding a part id, the EntryPoint model and a settable
 * method name.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IEntryPointBlock : IEntryExitPointBlock, IParamBlock, IDataBlock, IConnectionBlock
    {
        int PartId { get; }
        EntryPoint EntryPoint { get; }
        string MethodName { get; set; }
    }

}
