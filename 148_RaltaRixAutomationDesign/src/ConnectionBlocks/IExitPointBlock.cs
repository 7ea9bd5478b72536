/*
 * Exit-point form of the entry/exit block: it names its entry point, has a settable exit name and
 * exposes a result parameter fitting.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IExitPointBlock : IEntryExitPointBlock, IParamBlock, IDataBlock, IConnectionBlock
    {
        string EntryPointName { get; }
        string ExitPointName { get; set; }

        IParamFitting GetResultFitting();
    }
}
