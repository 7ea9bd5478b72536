namespace Torrovio.Scripting.Services;

using System.Collections.Generic;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

using Torrovio.RaltaRix.Services;

/// <summary>
/// compiles c# code
/// </summary>
public interface ICompilationService
{
    /// <summary>
    /// Compiles the specified code files
    /// </summary> 
    ICompileResult Emit(string assemblyName, IEnumerable<string> codeFiles, IEnumerable<string> referencedAssemblies, OptimizationLevel optimizationLevel);

    /// <summary>
    /// Compiles the specified code
    /// </summary> 
    ICompileResult Emit(string assemblyName, string code, IEnumerable<string> referencedAssemblies, OptimizationLevel optimizationLevel, out SyntaxTree syntaxTree);

    /// <summary>
    /// Compiles the specified code
    /// </summary> 
    ICompileResult Emit(string assemblyName, string code, IEnumerable<IAssembly> referencedAssemblies, OptimizationLevel optimizationLevel, out SyntaxTree syntaxTree);

    /// <summary>
    /// Compiles the specified code files
    /// </summary> 
    ICompileResult Emit(string assemblyName, IDictionary<string, SyntaxTree> syntaxTrees, IEnumerable<string> referencedAssemblies, OptimizationLevel optimizationLevel);

    /// <summary>
    /// Parses the specified code.
    /// </summary>
    SyntaxTree Parse(string code);

    /// <summary>
    /// Logs the diagnostics to the configured span-aware logging console. If the logger is not span-aware, this method
    /// will do nothing.
    /// </summary>
    /// <param name="diagnosticInfos">The diagnostic information objects to be logged.</param>
    void LogDiagnostics(IEnumerable<IDiagnosticInfo> diagnosticInfos);
}
