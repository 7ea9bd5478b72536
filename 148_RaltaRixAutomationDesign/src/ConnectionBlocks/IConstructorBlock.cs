/*
 * A standard connection block that also exposes its constructor name as text.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IConstructorBlock : IStandardConnectionBlock
    {
        string ConstructorName { get; }
    }
}
