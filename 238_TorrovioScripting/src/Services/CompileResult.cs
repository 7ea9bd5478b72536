/*
 * Read-only holder for an emit outcome: the success flag, the diagnostics, and the emitted bytes,
 * which InternalEmit leaves null when compilation fails.
 */
using System.Collections.Generic;

namespace Torrovio.Scripting.Services
{
    public class CompileResult : ICompileResult
    {
        public CompileResult(bool success, IEnumerable<IDiagnosticInfo> diagnosticInfos, byte[] assemblyData)
        {
            Success = success;
            DiagnosticInfos = diagnosticInfos;
            AssemblyData = assemblyData;
        }

        public bool Success { get; }

        public IEnumerable<IDiagnosticInfo> DiagnosticInfos { get; }

        public byte[] AssemblyData { get; }
    }
}
