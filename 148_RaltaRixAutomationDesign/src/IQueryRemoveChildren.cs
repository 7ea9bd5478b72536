/*
 * Answers whether the given GoObject children may be removed.
 */
using Northwoods.Go;

namespace RaltaRix.Automation.Design
{
    public interface IQueryRemoveChildren
    {
        bool CanRemoveChildren(GoObject[] children);
    }
}
