namespace Torrovio.Scripting.Services;

using System.Collections.Generic;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

/// <summary>
/// represents the result of compilation.
/// </summary>
public interface ICompileResult
{
    /// <summary>
    /// Gets a value indicating whether the compilation occurred without any errors.
    /// </summary>
    bool Success { get; }

    /// <summary>
    /// Gets the errors that occurred during compilation, if any. Otherwise it's empty.
    /// </summary>
    IEnumerable<IDiagnosticInfo> DiagnosticInfos { get; }

    /// <summary>
    /// Gets the 'assembly' data. This is the stream of bytes that represents the assembly that was emitted by the roslyn compiler.
    /// </summary>
    byte[] AssemblyData { get; }
}

/// <summary>
/// Compilation diagnostic info
/// </summary>
public interface IDiagnosticInfo
{
    /// <summary>
    /// Gets the Id associated with the diagnostic
    /// </summary>
    string Id { get; }

    /// <summary>
    /// The code file where the error occurred
    /// </summary>
    string CodeFile { get; }

    /// <summary>
    /// Gets the diagnostic's messagae
    /// </summary>
    string Message { get; }

    /// <summary>
    /// Gets a diagnostic's severity
    /// </summary>
    DiagnosticSeverity Severity { get; }

    //
    // Summary:
    //     Gets the DiagnosticDescriptor associated with the diagnostic
    DiagnosticDescriptor Descriptor { get; }
    //
    // Summary:
    //     Gets the warning level associated with the diagnostic. The warning level is an
    //     integer value (0-4) where 0 indicates an error, and 4 indicates an informational
    //     item.
    int WarningLevel { get; }
    //
    // Summary:
    //     Gets a value indicating whether the diagnostic is suppressed.
    bool IsSuppressed { get; }
    //
    // Summary:
    //     Gets the source location associated with the diagnostic.
    Location Location { get; }
    //
    // Summary:
    //     Additional Locations that are relevant to the diagnostic. e.g.
    // locations of duplicated methods.
    IReadOnlyList<Location> AdditionalLocations { get; }
    //
    // Summary:
    //     Returns the URI that provides detailed information about the diagnostic.
    string HelpUri { get; }
}
