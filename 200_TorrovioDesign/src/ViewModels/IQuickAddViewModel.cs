/*
 * Contract that exposes one method returning the selected item as object.
 */
namespace Torrovio.Design.ViewModels
{
    /// <summary>
    /// Provides a contract for quick add view models.
    /// </summary>
    public interface IQuickAddViewModel
    {
        object GetSelectedItem();
    }
}
