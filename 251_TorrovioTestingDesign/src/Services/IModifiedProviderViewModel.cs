namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides methods that will be called to update a view model's modified state
    /// when it changes.
    /// </summary>
    public interface IModifiedProviderViewModel
    {
        /// <summary>
        /// Called when the view model's modified status is updated.
        /// </summary>
        /// <param name="isModified">True if the view model is modified, otherwise False.</param>
        void UpdateModifiedState(bool isModified);
    }
}
