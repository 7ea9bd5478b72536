/*
 * Extends the JSON file loader with layering. A loaded object can list embedded layer files; each
 * is resolved through the bridge, loaded in turn and applied on top of the accumulated result.
 */
using RaltaRix.Services;


namespace Torrovio.Xray.DataLoaders
{
  /// <summary>
  /// Loads and saves data using a layered JSON formatted file
  /// </summary>
  /// <typeparam name="T">Any serializable data type that supports layering</typeparam>
  public class LayeredFileDataLoader<T> : FileDataLoader<T> where T : ILayeredData<T, string> 
  {
    public LayeredFileDataLoader( IProjectXrayContentBridgeService service )
      : base( service )
    {
    }

    /// <summary>
    /// Scans layer data for default layer
    /// </summary>
    public void SetDefaultLayer( string source, string defaultLayerName )
    {
      // Does nothing when the file is absent. Otherwise it reads the file uncompressed with
      // Newtonsoft's default settings rather than DeserializerSettings, and saves only when
      // SetDefaultLayer reports a change.
      if( DataExists( source ) )
      {
        string content = ContentBridgeService.GetContent( source );
        var data = Newtonsoft.Json.JsonConvert.DeserializeObject<T>( content );
        if( data.SetDefaultLayer( defaultLayerName ) )
        {
          SaveData( data, source );
        }
      }
    }

    /// <summary>
    /// Loads a file with layering support
    /// </summary>
    public override T LoadData( string source )
    {
      // Reads through GetTADContent with default settings, bypassing the base class's ".gz"
      // handling and DeserializerSettings.
      var data = Newtonsoft.Json.JsonConvert.DeserializeObject<T>( ContentBridgeService.GetTADContent( source ) );
      if( data.HasEmbeddedLayers() )
      {
        var embeddedLayers = data.RetrieveEmbeddedLayers();
        // Layers are applied in the order listed, each one to the result of the previous one.
        foreach( var layerSource in embeddedLayers )
        {
          var importedPathAndFileName = ContentBridgeService.GetImportTADFileName( source, layerSource );
          // Recursive call into this override, so a layer's own embedded layers are applied before
          // it is merged. For a file it cannot find, GetImportTADFileName returns null, which
          // GetTADContent rejects with ArgumentNullException in both bridge services.
          var layerData = LoadData( importedPathAndFileName);
          data = data.ApplyLayer( layerData );
        }
      }
      return data;
    }
  }
}
