/*
 * A single hook that receives the array of GoObject children being removed.
 */
using Northwoods.Go;

namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// Allows implementer to handle child block removal.
    /// This is generally used to remove a related fitting blocks prior to removal.
    /// </summary>
    public interface ICustomRemoveChild
    {
        void Removing(GoObject[] children);
    }
}
