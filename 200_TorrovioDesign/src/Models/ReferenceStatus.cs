/*
 * Reference states; Default is zero, distinct from both Added and NotAdded.
 */
namespace Torrovio.Design.Models
{
    public enum ReferenceStatus
    {
        Default = 0,
        Added,
        NotAdded
    }
}
