/*
 * Reads and writes translator metadata as indented JSON, optionally saving it to a file and always
 * returning the JSON text. Plain metadata is written without type names and read back as the base
 * type. Design metadata embeds type names, so the concrete type of each of its objects is
 * recorded.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Torrovio.Exceptions;

namespace RaltaRix.ExpressTranslators
{
	public static class ExpressTranslatorMetadataHelper
	{
		public static ExpressTranslatorMetadata ReadMetadata(string fileName)
		{
			if (string.IsNullOrEmpty(fileName))
				throw new ArgumentNullException(nameof(fileName));
			// The extension check ignores case and happens before any file access.
			if (!fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
				throw new BaseApplicationException("Invalid metadata file: " + fileName);

			var json = File.ReadAllText(fileName);
			var metaData = JsonConvert.DeserializeObject<ExpressTranslatorMetadata>(json);

			return metaData;
		}

		public static string WriteMetadata(ExpressTranslatorMetadata metadata, string fileName = null)
		{
			if (metadata == null)
				throw new ArgumentNullException(nameof(metadata));
			// A null or empty fileName skips the file write and only returns the JSON; a name
			// ending in .design.json also passes this check.
			if (!string.IsNullOrEmpty(fileName) && !fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
				throw new BaseApplicationException("Invalid metadata file: " + fileName);

			var settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None, Formatting = Formatting.Indented };
			var json = JsonConvert.SerializeObject(metadata, settings);
			if (!string.IsNullOrEmpty(fileName))
				File.WriteAllText(fileName, json);

			return json;
		}

		public static string WriteDesignMetadata(ExpressTranslatorDesignMetadata metadata, string fileName = null)
		{
			if (metadata == null)
				throw new ArgumentNullException(nameof(metadata));
			if (!string.IsNullOrEmpty(fileName) && !fileName.EndsWith(".design.json", StringComparison.OrdinalIgnoreCase))
				throw new BaseApplicationException("Invalid design metadata file: " + fileName);

			// TypeNameHandling.Objects writes a $type entry for every object, using the simple
			// assembly name without version details; the file name must end in .design.json.
			var settings = new JsonSerializerSettings
			{
				TypeNameHandling = TypeNameHandling.Objects,
				TypeNameAssemblyFormatHandling = TypeNameAssemblyFormatHandling.Simple,
				Formatting = Formatting.Indented
			};
			var json = JsonConvert.SerializeObject(metadata, settings);
			if (!string.IsNullOrEmpty(fileName))
				File.WriteAllText(fileName, json);
			return json;
		}
	}
}
