/*
 * Wraps a Roslyn Diagnostic together with the key of the code file it came from. CodeFile may be
 * null for diagnostics without a source tree, but a null diagnostic is rejected. Every other
 * property reads through to the wrapped diagnostic on each access, so Message is formatted again
 * each time it is read.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace Torrovio.Scripting.Services
{
    public class DiagnosticInfo : IDiagnosticInfo
    {
        private readonly Diagnostic mDiagnostic;

        public DiagnosticInfo(string codeFile, Diagnostic diagnostic)
        {
            CodeFile = codeFile;
            mDiagnostic = diagnostic ?? throw new System.ArgumentNullException("diagnostic");
        }

        public string Id => mDiagnostic.Id;

        public string CodeFile { get; }

        public string Message => mDiagnostic.GetMessage();

        public DiagnosticSeverity Severity => mDiagnostic.Severity;

        public DiagnosticDescriptor Descriptor => mDiagnostic.Descriptor;

        public int WarningLevel => mDiagnostic.WarningLevel;

        public bool IsSuppressed => mDiagnostic.IsSuppressed;

        public Location Location => mDiagnostic.Location;

        public IReadOnlyList<Location> AdditionalLocations => mDiagnostic.AdditionalLocations;

        /// <summary>
        /// Taken from the descriptor's help link, which may be empty when the descriptor defines
        /// none.
        /// </summary>
        public string HelpUri => mDiagnostic.Descriptor.HelpLinkUri;
    }
}
