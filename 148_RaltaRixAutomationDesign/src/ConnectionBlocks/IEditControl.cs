/*
 * Lets an editing control end its current edit, returning a bool result.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface IEditControl
    {
        bool EndEdit();
    }
}
