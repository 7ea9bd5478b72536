/*
 * Holds the lightweight, JSON-persisted description of a translator designer: an id, a version, an
 * author, the control target type name and the supported types with their version ranges. The copy
 * constructor clones another instance's content under a fresh id.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RaltaRix.ExpressTranslators
{
	/// <summary>
	///     This class represents light-weight meta data that does not need to reference the 'SDK Core' designer assemblies.
	///     This class will be persisted as a json file and serve as an indicator that specific SDK Extension has an
	///     associated designer.
	///     This class will also be used by the SDK Core designer to resolve a concrete designer at run-time.
	/// </summary>
	public class ExpressTranslatorMetadata
	{
		/// <summary>
		/// Get-only and preinitialized, so it is never null; the negative JsonProperty orders write
		/// Id, Version, Author, ControlTargetTypeName and then this list first.
		/// </summary>
		[JsonProperty(Order = -5)] public List<SupportedTypeInfo> SupportedTypes { get; } = new List<SupportedTypeInfo>();

		public ExpressTranslatorMetadata()
		{
		}

		public ExpressTranslatorMetadata(ExpressTranslatorMetadata metadata)
		{
			if (metadata == null)
				throw new ArgumentNullException(nameof(metadata));

			// A new uppercase GUID is generated rather than copied, so a copy never shares the
			// source's Id.
			Id = Guid.NewGuid().ToString().ToUpper();
			Version = metadata.Version;
			Author = metadata.Author;
			ControlTargetTypeName = metadata.ControlTargetTypeName;

			// Each entry is copied into a new SupportedTypeInfo, so editing the copy's list leaves
			// the source untouched.
			foreach (var supportedType in metadata.SupportedTypes)
				SupportedTypes.Add(new SupportedTypeInfo(supportedType));
		}

		/// <summary>
		///     Provides a guid that is used for encode/decode operations in addition to uniquely identify the designer.
		/// </summary>
		[JsonProperty(Order = -9)]
		public string Id { get; set; }

		/// <summary>
		///     Specifies the version of the designer.
		/// </summary>
		[JsonProperty(Order = -8)]
		public string Version { get; set; }

		/// <summary>
		///     Specifies the author of the designer.
		/// </summary>
		[JsonProperty(Order = -7)]
		public string Author { get; set; }

		/// <summary>
		///     Specifies the type of the corresponding control target in stringified format.
		/// </summary>
		[JsonProperty(Order = -6)]
		public string ControlTargetTypeName { get; set; }
	}
}
