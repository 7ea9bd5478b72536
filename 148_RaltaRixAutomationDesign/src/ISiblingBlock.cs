/*
 * Flags whether removing this block also deletes its siblings.
 */
namespace RaltaRix.Automation.Design
{
    public interface ISiblingBlock
    {
        bool DeleteSiblingsOnRemove { get; }
    }
}
