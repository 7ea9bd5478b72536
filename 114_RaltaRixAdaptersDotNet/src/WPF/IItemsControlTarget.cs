/*
 * Returns the content of the item at a given index as strings.
 */
namespace RaltaRix.Adapters.DotNet.WPF
{
    public interface IItemsControlTarget
    {
        string[] GetItemContent(int index);
    }
}
