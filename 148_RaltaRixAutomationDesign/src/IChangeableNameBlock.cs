/*
 * A block whose name editability and default name can both be read and set.
 */
namespace RaltaRix.Automation.Design
{
    public interface IChangeableNameBlock
    {
        bool CanEditName { get; set; }
        string DefaultName { get; set; }
    }
}
