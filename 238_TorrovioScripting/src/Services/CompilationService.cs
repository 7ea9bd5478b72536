/*
 * Compiles C# source into a library assembly in memory using Roslyn. Each public Emit overload
 * checks its inputs and builds a map from a key to a syntax tree. The key is a file path, the
 * fixed "Code", or a key the caller chooses. It turns the references into MetadataReference
 * objects and hands both to InternalEmit. InternalEmit compiles, maps each diagnostic back to the
 * key of the tree it came from and, on success, registers the bytes with the in-memory
 * registration service. References that exist only in memory are written to temp files first.
 * LogDiagnostics then sends the results to the logger by severity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Torrovio.Core;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Scripting.Services
{
    /// <summary>
    /// As a singleton, one instance and its injected services serve every Emit call.
    /// </summary>
    [RaltaRix.Service(typeof(ICompilationService), RaltaRix.ServiceType.Singleton, SupportedContainers.All)]
    public class CompilationService : ICompilationService
    {
        private readonly ILogger mLogger;
        private readonly IFileService mFileService;
        /// <summary>
        /// Receives every successfully emitted assembly and supplies the bytes of in-memory
        /// references.
        /// </summary>
        private readonly IInMemoryAssemblyRegistrationService mInMemoryAssemblyRegistrationService;
        /// <summary>
        /// Supplies the temp folder where in-memory references are written out as files.
        /// </summary>
        private readonly IKnownFolderService mKnownFolderService;

        public CompilationService(ILogger logger, IFileService fileService, IInMemoryAssemblyRegistrationService inMemoryAssemblyRegistrationService, Torrovio.RaltaRix.Services.IKnownFolderService knownFolderService)
        {            
            mLogger = logger;
            mFileService = fileService;
            mInMemoryAssemblyRegistrationService = inMemoryAssemblyRegistrationService;
            mKnownFolderService = knownFolderService;
        }

        /// <summary>
        /// Compiles files from disk. Each file path becomes the key reported as CodeFile on
        /// diagnostics from that file. A missing file throws ApplicationException before anything
        /// is compiled.
        /// </summary>
        public ICompileResult Emit(string assemblyName, IEnumerable<string> codeFiles, IEnumerable<string> referencedAssemblies, OptimizationLevel optimizationLevel)
        {
            if (String.IsNullOrWhiteSpace(assemblyName))
            {
                throw new ArgumentNullException("assemblyName");
            }

            if (codeFiles == null)
            {
                throw new ArgumentNullException("codeFiles");
            }

            // Any() and GetSyntaxTrees each enumerate codeFiles, so a lazily generated sequence
            // runs twice.
            if (!codeFiles.Any())
            {
                throw new ArgumentException("No files to compile.", "codeFiles");
            }

            if (referencedAssemblies == null)
            {
                throw new ArgumentNullException("referencedAssemblies");
            }

            // A path given twice makes Dictionary.Add in GetSyntaxTrees throw ArgumentException.
            var syntaxTrees = GetSyntaxTrees(codeFiles);
            var references = GetReferences(referencedAssemblies);

            return InternalEmit(assemblyName, syntaxTrees, references, optimizationLevel);
        }

        /// <summary>
        /// Compiles one source string. The parsed tree is handed back through syntaxTree so callers
        /// can inspect it alongside the diagnostics.
        /// </summary>
        public ICompileResult Emit(string assemblyName, string code, IEnumerable<string> referencedAssemblies, OptimizationLevel optimizationLevel, out SyntaxTree syntaxTree)
        {
            if (String.IsNullOrWhiteSpace(assemblyName))
            {
                throw new ArgumentNullException("assemblyName");
            }

            if (String.IsNullOrWhiteSpace(code))
            {
                throw new ArgumentNullException("code");
            }

            if (referencedAssemblies == null)
            {
                throw new ArgumentNullException("referencedAssemblies");
            }

            syntaxTree = Parse(code);

            // Every diagnostic located in this tree will report "Code" as its CodeFile.
            var syntaxTrees = new Dictionary<string, SyntaxTree>
            {
                {"Code", syntaxTree}
            };

            var references = GetReferences(referencedAssemblies);

            return InternalEmit(assemblyName, syntaxTrees, references, optimizationLevel);
        }

        /// <summary>
        /// Same as the string-reference overload, but references are IAssembly objects. Those
        /// without a disk location are written to temp files by GetReferences and deleted
        /// afterwards.
        /// </summary>
        public ICompileResult Emit(string assemblyName, string code, IEnumerable<IAssembly> referencedAssemblies, OptimizationLevel optimizationLevel, out SyntaxTree syntaxTree)
        {
            if (String.IsNullOrWhiteSpace(assemblyName))
            {
                throw new ArgumentNullException("assemblyName");
            }

            if (String.IsNullOrWhiteSpace(code))
            {
                throw new ArgumentNullException("code");
            }

            if (referencedAssemblies == null)
            {
                throw new ArgumentNullException("referencedAssemblies");
            }

            syntaxTree = Parse(code);

            var syntaxTrees = new Dictionary<string, SyntaxTree>
            {
                {"Code", syntaxTree}
            };

            var references = GetReferences(referencedAssemblies);

            var results = InternalEmit(assemblyName, syntaxTrees, references, optimizationLevel);

            // Cleanup only runs when InternalEmit returns normally, and only after compilation has
            // finished with the references.
            CleanupReferences(referencedAssemblies);

            return results;
        }
        
        /// <summary>
        /// Compiles caller-built trees. The dictionary keys become the CodeFile of diagnostics. An
        /// empty dictionary is not rejected here and is passed on to the compiler.
        /// </summary>
        public ICompileResult Emit(string assemblyName, IDictionary<string, SyntaxTree> syntaxTrees, IEnumerable<string> referencedAssemblies, OptimizationLevel optimizationLevel)
        {
            if (String.IsNullOrWhiteSpace(assemblyName))
            {
                throw new ArgumentNullException("assemblyName");
            }

            if (syntaxTrees == null)
            {
                throw new ArgumentNullException("syntaxTrees");
            }

            if (referencedAssemblies == null)
            {
                throw new ArgumentNullException("referencedAssemblies");
            }

            var references = GetReferences(referencedAssemblies);

            return InternalEmit(assemblyName, syntaxTrees, references, optimizationLevel);
        }

        /// <summary>
        /// Shared by all overloads. Emit failure does not throw: it yields a result with Success
        /// false, the diagnostics and null bytes.
        /// </summary>
        private CompileResult InternalEmit(string assemblyName, IDictionary<string, SyntaxTree> syntaxTrees, IEnumerable<MetadataReference> referencedAssemblies, OptimizationLevel optimizationLevel)
        {
            var compilationOptions = new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, optimizationLevel: optimizationLevel);
            
            // Only the tree values go to the compiler. The keys are kept so diagnostics can be
            // traced back to their source.
            var compilation = CSharpCompilation.Create(assemblyName, syntaxTrees.Values, referencedAssemblies, compilationOptions);
            using (var outStream = new MemoryStream())
            {
                // Roslyn writes the assembly into outStream and reports errors through emitResult
                // rather than exceptions.
                var emitResult = compilation.Emit(outStream);
                var diagnosticInfoList = new List<IDiagnosticInfo>();
                foreach (var diagnostic in emitResult.Diagnostics)
                {
                    // Trees are matched by reference. A diagnostic from tree T in a map {"a.cs":
                    // T} gets key "a.cs". Diagnostics with no source tree, such as those about
                    // references or options, get a null key.
                    var key = diagnostic.Location.SourceTree != null
                        ? syntaxTrees.First(kvp => kvp.Value == diagnostic.Location.SourceTree).Key
                        : null;

                    var diagnosticInfo = new DiagnosticInfo(key, diagnostic);
                    diagnosticInfoList.Add(diagnosticInfo);
                }

                // Stays null on failure, so AssemblyData is null whenever Success is false.
                byte[] assemblyData = null;

                if (emitResult.Success)
                {
                    // ToArray copies the bytes, so they outlive the stream disposed at the end of
                    // the using block.
                    assemblyData = outStream.ToArray();
                    // The registration service keys by short name, so this replaces any earlier
                    // assembly registered under the same short name.
                    mInMemoryAssemblyRegistrationService.RegisterInMemoryAssembly(assemblyName, assemblyData);
                }

                return new CompileResult(emitResult.Success, diagnosticInfoList, assemblyData);
            }
        }

        /// <summary>
        /// Parses with default C# options. Syntax errors do not throw here; they surface as
        /// diagnostics when the tree is compiled.
        /// </summary>
        public SyntaxTree Parse(string code)
        {
            if (String.IsNullOrWhiteSpace(code))
            {
                throw new ArgumentNullException("code");
            }

            var options = new CSharpParseOptions();
            return CSharpSyntaxTree.ParseText(code, options);
        }

        public void LogDiagnostics(IEnumerable<IDiagnosticInfo> diagnosticInfos)
        {
            if (diagnosticInfos == null)
            {
                throw new ArgumentNullException("diagnosticInfos");
            }

            foreach (var diagnosticInfo in diagnosticInfos)
            {
                // Example: a message "; expected" at a location in file "a.cs" logs as "';
                // expected' at '<location>' in 'a.cs'.". A null CodeFile prints as empty quotes.
                var logMsg = $"'{diagnosticInfo.Message}' at '{diagnosticInfo.Location}' in '{diagnosticInfo.CodeFile}'.";

                // Covers all four Roslyn severities; Hidden diagnostics go to the debug level.
                switch (diagnosticInfo.Severity)
                {
                    case DiagnosticSeverity.Error:
                        mLogger.LogError<CompilationService>(RuntimeLoggerConsts.SCRIPT, logMsg);
                        break;

                    case DiagnosticSeverity.Warning:
                        mLogger.LogWarning<CompilationService>(RuntimeLoggerConsts.SCRIPT, logMsg);
                        break;

                    case DiagnosticSeverity.Info:
                        mLogger.LogInformation<CompilationService>(RuntimeLoggerConsts.SCRIPT, logMsg);
                        break;

                    case DiagnosticSeverity.Hidden:
                        mLogger.LogDebug<CompilationService>(RuntimeLoggerConsts.SCRIPT, logMsg);
                        break;
                }
            }
        }

        /// <summary>
        /// Reads and parses each file. Any missing file throws, so no compilation runs with a
        /// partial set of sources.
        /// </summary>
        private Dictionary<string, SyntaxTree> GetSyntaxTrees(IEnumerable<string> codeFiles)
        {
            var dict = new Dictionary<string, SyntaxTree>();

            foreach (var file in codeFiles)
            {
                if (!mFileService.FileExists(file))
                {
                    // Checked before reading so the error names the path.
                    throw new ApplicationException("Could not find file: '" + file + "'");
                }

                var code = mFileService.ReadAllText(file);
                // Parse throws ArgumentNullException for a file that is empty or only whitespace.
                var st = Parse(code);

                dict.Add(file, st);
            }

            return dict;
        }

        /// <summary>
        /// Turns assembly file paths into references. A missing file throws ApplicationException
        /// rather than being skipped.
        /// </summary>
        private IEnumerable<MetadataReference> GetReferences(IEnumerable<string> assemblyFiles)
        {
            var references = new List<MetadataReference>();

            foreach (var assemblyFile in assemblyFiles)
            {         
                if (!mFileService.FileExists(assemblyFile))
                {
                    throw new ApplicationException("Could not find assembly: '" + assemblyFile + "'");
                }

                var reference = MetadataReference.CreateFromFile(assemblyFile);
                references.Add(reference);
            }

            return references;
        }

        private IEnumerable<MetadataReference> GetReferences(IEnumerable<IAssembly> assemblies)
        {
            var references = new List<MetadataReference>();

            foreach (var assembly in assemblies)
            {
                // Roslyn reads references only from files, so an in-memory assembly needs a copy
                // on disk.
                if (!String.IsNullOrWhiteSpace(assembly.Location))
                {                 
                    var reference = MetadataReference.CreateFromFile(assembly.Location);
                    references.Add(reference);
                }
                else
                {
                    //  We need to write them out to a temp file, as Roslyn doesn't have understanding of in-memory assemblies.
                    var tempFile = Path.Combine(mKnownFolderService.TempFolder, assembly.FullName + ".dll");

                    // An existing temp file is used as it is and is not rewritten from the
                    // registered bytes.
                    if (mFileService.FileExists(tempFile))
                    {
                        var reference = MetadataReference.CreateFromFile(tempFile);
                        references.Add(reference);
                    }
                    else
                    {
                        // An assembly with no location that is not registered is skipped without
                        // error and contributes no reference.
                        if (mInMemoryAssemblyRegistrationService.IsRegistered(assembly))
                        {
                            // Writes the registered bytes so CreateFromFile has a file to read.
                            mFileService.WriteAllBytes(tempFile, mInMemoryAssemblyRegistrationService.GetAssemblyBytes(assembly));

                            var reference = MetadataReference.CreateFromFile(tempFile);
                            references.Add(reference);
                        }
                    }
                }                
            }

            return references;
        }

        /// <summary>
        /// Deletes the temp files GetReferences may have written. The path is built the same way,
        /// and only assemblies still registered in memory are considered.
        /// </summary>
        private void CleanupReferences(IEnumerable<IAssembly> referencedAssemblies)
        {
            foreach (var referencedAssembly in referencedAssemblies)
            {
                if (mInMemoryAssemblyRegistrationService.IsRegistered(referencedAssembly))
                {
                    var tempFile = Path.Combine(mKnownFolderService.TempFolder, referencedAssembly.FullName + ".dll");

                    if (mFileService.FileExists(tempFile))
                    {
                        mFileService.DeleteFile(tempFile);
                    }
                }
            } 
        }
    }
}
