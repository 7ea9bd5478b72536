using System;
using System.Collections.Generic;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// Represents a Translator's data and configuration for lookups.
    /// </summary>
    public interface ITranslatorData
    {
        /// <summary>
        /// Represents friendly name of the translator
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Represents the file to load the translator assembly from
        /// </summary>
        string File { get; set; }

        /// <summary>
        /// Represents the .NET Type of the translator to load.
        /// </summary>
        string Type { get; set; }

        /// <summary>
        /// Represents native .NET Type of the translator.
        /// </summary>
        string NativeType { get; set; }

        /// <summary>
        /// When not empty, represents a list of files that must exist
        /// <remarks>
        /// The paths may be absolute or relative.  If relative, it is relative to
        /// the factory.
        /// </remarks>
        /// </summary>
        IList<string> DeployedFiles { get; }
    }
}
