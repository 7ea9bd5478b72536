/*
 * Reads and writes objects of type T as JSON through an IProjectXrayContentBridgeService, which
 * does the actual file access. A path ending in ".gz" selects the bridge's compressed content
 * calls in both directions; any other path uses the plain ones. Serialization and deserialization
 * use separate settings, either the shared static defaults or ones passed to the constructor. The
 * serializer writes type names through the nested TypeAliasBinder.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RaltaRix.Services;

namespace Torrovio.Xray.DataLoaders
{
  /// <summary>
  /// Loads and saves data using a JSON formatted file
  /// </summary>
  /// <typeparam name="T">Any serializable type</typeparam>
  public class FileDataLoader<T> : IDataLoader<T, string>
  {
      /// <summary>Default settings for serializing Xray data to the bridge</summary>
      private static readonly JsonSerializerSettings mDefaultJsonSerializerSettings =
      new JsonSerializerSettings
      {
        TypeNameHandling = TypeNameHandling.Objects,
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate,
        ContractResolver = new DefaultContractResolver(),
        Formatting = Formatting.Indented,
        MissingMemberHandling = MissingMemberHandling.Ignore,
        SerializationBinder = new TypeAliasBinder()
      };

      /// <summary>Default settings for deserializing Xray data from the bridge</summary>
      private static readonly JsonSerializerSettings mDefaultJsonDeserializerSettings =
      new JsonSerializerSettings
      {
// If the schema changes, existing runs of the framework will break. The
// purpose of this setting is to allow us to ignore the elements in the data
// file that don't match the object model doing the deserialization.
        NullValueHandling = NullValueHandling.Ignore,
        DefaultValueHandling = DefaultValueHandling.Populate,
        MissingMemberHandling = MissingMemberHandling.Ignore,
        MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead,
      };

      /// <summary>Service for loading/saving files.</summary>
      protected readonly IProjectXrayContentBridgeService ContentBridgeService;

      /// <summary>Describes what is used to serialize services.</summary>
      protected readonly JsonSerializerSettings SerializerSettings;

      /// <summary>Describes what is used to deserialize services.</summary>
      protected readonly JsonSerializerSettings DeserializerSettings;

      public FileDataLoader( IProjectXrayContentBridgeService service )
      {
        // Both settings objects are the shared static instances, so mutating them through these
        // fields changes every loader that uses the defaults.
        ContentBridgeService = service;
                SerializerSettings = mDefaultJsonSerializerSettings;
                DeserializerSettings = mDefaultJsonDeserializerSettings;
            }

      public FileDataLoader( IProjectXrayContentBridgeService service, JsonSerializerSettings serializationSettings, JsonSerializerSettings deserializationSettings )
        : this( service )
      {
                // Runs after the chained constructor, so the supplied settings replace the
                // defaults.
                SerializerSettings = serializationSettings;
                DeserializerSettings = deserializationSettings;
      }
      

      public virtual T LoadData( string source )
      {
        string data = string.Empty;
        // Case-sensitive suffix test, so "data.GZ" is read as plain text. A null source throws
        // NullReferenceException here.
        if( source.EndsWith( ".gz" ) )
        {
          data = ContentBridgeService.GetCompressedContent( source );
        }
        else
        {
          data = ContentBridgeService.GetContent( source );
        }


        // The DesignFile and DirectFile bridges return an empty string for a missing compressed
        // file, so such a file loads as default(T), which is null for reference types, instead of
        // failing.
        if( string.IsNullOrEmpty( data ) )
        {
          return default(T);
        }

        return JsonConvert.DeserializeObject<T>( data, DeserializerSettings );
      }

      public void SaveData( T data, string destination )
      {
        // Compares the exact extension, so the choice of compressed or plain output matches
        // LoadData's ".gz" test.
        if( string.Compare( Path.GetExtension( destination ), ".gz") != 0 )
        {
          ContentBridgeService.SetContent( destination, SerializeData( data ) );
        }
        else
        {
          ContentBridgeService.SetCompressedContent( destination, SerializeData( data ) );
        }
      }

      public bool DataExists( string source )
      {
        return ContentBridgeService.RelativeFileExists( source );
      }
      public void CreateArtifact( string destination )
      {
        // Passes null content and always uses the plain, uncompressed call, leaving the bridge to
        // decide what an empty artifact is.
        ContentBridgeService.SetContent( destination, null );
      }

      public string SerializeData( T data )
      {
        // Produces the same text that SaveData writes, using SerializerSettings.
        return JsonConvert.SerializeObject( data, SerializerSettings );
      }

      /// <summary>
      /// Converts type names to aliases for JSON serialization
      /// </summary>
      private class TypeAliasBinder : ISerializationBinder
    {
      public void BindToName( Type serializedType, out string assemblyName, out string typeName )
      {
        // A null assembly name keeps assembly information out of the written type name.
        assemblyName = null;
        // Type.Name has no namespace, so only the bare class name is written.
        typeName = serializedType.Name;

        // If the type name is a generic, only save the class name
        // i.e. ExecutionStatus
        int backTickIndex = typeName.IndexOf( "`" );
        // Generic names carry a backtick arity suffix, so "List`1" is written as "List" and the
        // type arguments are not recorded.
        if( backTickIndex >= 0 )
        {
          typeName = typeName.Substring( 0, backTickIndex );
        }
      }

      public Type BindToType( string assemblyName, string typeName )
      {
        // Looks the stored name up with Type.GetType; the assemblyName argument is not used.
        return Type.GetType( typeName );
      }
    }
  }
}
