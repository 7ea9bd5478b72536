namespace Torrovio.Studio.Shared.Collections
{
    /// <summary>
    /// The way <see cref="NavigatableCollection{T}.Move"/> steps.
    /// </summary>
    public enum NavigationDirection
    {
        Next,
        Previous
    }
}
