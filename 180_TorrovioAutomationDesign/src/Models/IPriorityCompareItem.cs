/*
 * Lets items carry a flag that comparisons such as SelectionModel.CompareTo use to rank flagged
 * items earlier.
 */
namespace Torrovio.Automation.Design.Models
{
    public interface IPriorityCompareItem
    {
        bool PriorityCompare { get; set; }
    }
}
