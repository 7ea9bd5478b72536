/*
 * Describes one type a designer supports, with its minimum and maximum versions kept as strings
 * and serialized in the order TypeName, MinimumVersion, MaximumVersion.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;

namespace RaltaRix.ExpressTranslators
{
	/// <summary>
	/// The debugger shows an entry as, for example, Button - 1.0:2.0.
	/// </summary>
	[DebuggerDisplay("{TypeName} - {MinimumVersion}:{MaximumVersion}")]
	public class SupportedTypeInfo
	{
		/// <summary>
		/// The parameterless form lets the JSON deserializer create instances and fill in the
		/// properties.
		/// </summary>
		public SupportedTypeInfo()
		{
		}

		public SupportedTypeInfo(string typeName, string minVersion, string maxVersion)
		{
			// The type name must contain visible characters, while the versions only need to be
			// non-null, so empty version strings are accepted.
			if (string.IsNullOrWhiteSpace(typeName))
				throw new ArgumentNullException(nameof(typeName));
			if (minVersion == null)
				throw new ArgumentNullException(nameof(minVersion));
			if (maxVersion == null)
				throw new ArgumentNullException(nameof(maxVersion));

			TypeName = typeName;
			MinimumVersion = minVersion;
			MaximumVersion = maxVersion;
		}

		/// <summary>
		/// Copies through the validating constructor, so copying details that have null fields
		/// throws ArgumentNullException.
		/// </summary>
		public SupportedTypeInfo(SupportedTypeInfo details) :
			this(details.TypeName, details.MinimumVersion, details.MaximumVersion)
		{
		}

		/// <summary>
		///     Specifies the value associated with the type that the designer supports.
		///     This value specific type-name is what the designer will be provided by the runtime.
		/// </summary>
		[JsonProperty(Order = 1)]
		public string TypeName { get; set; }

		/// <summary>
		///     Specifies the minimum version of the type that the designer supports.
		///     This value is used by the runtime to provide the correct designer based on instances
		///     of the type found in the simulator assets or application.
		/// </summary>
		[JsonProperty(Order = 2)]
		public string MinimumVersion { get; set; }

		/// <summary>
		///     Specifies the maximum version of the type that the designer supports.
		///     This value should represent the expected maximum version of a given type.
		///     This value is used by the runtime to provide the correct designer based on instances
		///     of the type found in the simulator assets or application.
		/// </summary>
		[JsonProperty(Order = 3)]
		public string MaximumVersion { get; set; }
	}
}
