/*
 * Extends the select contract for list boxes with a read-only MultiSelect flag, the selected
 * indices as an int array, and selection set per index.
 */
namespace RaltaRix.Adapters.Web.WebBase.IHtmlTargets
{
    /// <summary>
    /// An HTML select element target shown as a list box.
    /// </summary>
    public interface IHtmlSelectListBoxElementTarget : IHtmlSelectElementTarget
    {
        bool MultiSelect { get; }

        int[] SelectedIndices { get; }

        void SetSelected(int index, bool value);
    }
}
