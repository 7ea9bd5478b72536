/*
 * Serializes extension design metadata to indented JSON and returns the JSON, optionally also
 * writing it to a file whose name must end in .design.json.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Torrovio.Exceptions;

namespace RaltaRix.ExpressTranslators
{
	public static class ExtensionMetadataHelper
	{
		/// <summary>
		/// Creates and persists/returns a metadata instance.
		/// </summary>
		/// <param name="metadata">The metadata instance to serialize.</param>
		/// <param name="fileName">(optional) Name of the file the metadata instance as being persisted to.</param>
		/// <returns>String representing the serialized metadata.</returns>
		/// <exception cref="System.ArgumentNullException">metadata</exception>
		/// <exception cref="BaseApplicationException">
		/// Invalid design metadata file:  + fileName
		/// </exception>
		public static string WriteDesignMetadata(ExtensionDesignMetadata metadata, string fileName = null)
		{
			if (metadata == null)
				throw new ArgumentNullException(nameof(metadata));
			if (!string.IsNullOrEmpty(fileName) && !fileName.EndsWith(".design.json", StringComparison.OrdinalIgnoreCase))
				throw new BaseApplicationException("Invalid design metadata file: " + fileName);

			// Each object is written with a $type entry naming its type and simple assembly name,
			// the same settings used for translator design metadata.
			var settings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Objects,
				TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
				Formatting = Formatting.Indented
			};
			var json = JsonConvert.SerializeObject(metadata, settings);
			// Without a file name nothing is written to disk.
			if (!string.IsNullOrEmpty(fileName))
				File.WriteAllText(fileName, json);
			return json;
		}
	}
}
