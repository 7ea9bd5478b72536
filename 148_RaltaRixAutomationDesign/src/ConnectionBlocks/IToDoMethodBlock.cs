/*
 * Connection block with a settable method name; its description can only be changed through
 * UpdateDescription.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IToDoMethodBlock : IConnectionBlock
    {
        string MethodName { get; set; }        
        string Description { get; }
        void UpdateDescription(string description);        
    }
}
