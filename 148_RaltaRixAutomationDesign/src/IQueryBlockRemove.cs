/*
 * A single bool query a block answers to allow or refuse its removal.
 */
namespace RaltaRix.Automation.Design
{
    /// <summary>
    /// Allows a block to indicate whether or not it can be removed.
    /// </summary>
    public interface IQueryBlockRemove
    {
        bool CanRemove();
    }
}
