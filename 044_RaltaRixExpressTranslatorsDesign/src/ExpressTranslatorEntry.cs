using System;
using RaltaRix.Adapters.ExpressTranslators;

namespace RaltaRix.ExpressTranslators.Design
{
    /// <summary>
    /// One express translator of the store (ExpressTranslatorStore): read from a translator's metadata file or from
    /// the attributes of its code, for one native type.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{Id} - {Version} - {NativeTypeName}")]
    public class ExpressTranslatorEntry : IExpressTranslatorEntry
    {
        public string Name { get; set; }

        public string NativeTypeName { get; set; }

        public string TargetType { get; set; }

        public Version MinimumNativeVersion { get; set; }

        public Version MaximumNativeVersion { get; set; }

        public string Id { get; set; }

        public Version Version { get; set; }

        public string Author { get; set; }

        public string FileLocation { get; set; }

        public bool IsExtension { get; set; }

        public SignatureStatus SignatureStatus { get; set; }
    }
}
