namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// The properties of the open project, as the project properties grid shows and edits them.
    /// </summary>
    public interface IProjectPropertiesService
    {
        /// <returns>the object whose properties the grid shows.</returns>
        object GetPropertiesObject();

        /// <summary>
        /// Called after the property <paramref name="propertyName"/> of <paramref name="propertiesObject"/> was edited.
        /// </summary>
        void OnPropertyChange(object propertiesObject, string propertyName);
    }
}
