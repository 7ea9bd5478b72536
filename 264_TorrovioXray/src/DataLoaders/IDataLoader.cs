/*
 * Declares two generic storage contracts: IDataLoader moves data of type T to and from a location
 * of type V, and ILayeredData merges layers of T and splits embedded layers back out as V
 * instances.
 */
namespace Torrovio.Xray.DataLoaders
{
    /// <summary>
    /// T is the data in memory, and V is both the source read from and the destination written to.
    /// One location value therefore serves loading, saving and the existence check.
    /// </summary>
    public interface IDataLoader<T, V>
    {
        T LoadData(V source);
        void SaveData(T data, V destination);
        /// <summary>
        /// Unlike SaveData, this takes only the destination, so it works on the location alone,
        /// without any data.
        /// </summary>
        void CreateArtifact(V destination);
        bool DataExists(V source);
    }
    /// <summary>
    /// Provides a database loader interface for loading multiple distinct modules of a database file into a singular data set.
    /// </summary>
    public interface ILayeredData<T,V>
    {

        /// <summary>
        /// Setting config type mode (NoTransform or Legacy) for a config database
        /// </summary>
        /// <param name="defaultLayerName">Persisted as default name of the layer</param>
        /// <returns>Indicates whether set default transform type successfully</returns>
        bool SetDefaultLayer(string defaultLayerName);


        /// <summary>
        /// Merges down into the preceding layer the new layer, while using the opposing layer as a mask.
        /// </summary>
        /// <param name="newLayer">The layer grid to deploy.</param>
        T ApplyLayer(T newLayer);


        /// <summary>
        /// Determines whether the grid instance contains embeded layers for independent export and import.
        /// </summary>
        /// <remarks>
        /// This is used for database format conversions, such as the case of transforming xrayTemplate.gz from
        /// No-Transform to Legacy. This method allows the system to detect the presence of an additional layer
        /// that was previously exported as an additional instance, and has now been embedded in the primary export.
        /// </remarks>
        bool HasEmbeddedLayers();

        /// <summary>
        /// Retrieves the embedded layers as seperate instances of the grid class.
        /// </summary>
        /// <returns>An array of instance data that represents the layers in the grid ordered by age.</returns>
        V[] RetrieveEmbeddedLayers();
    }
}
