/*
 * Builds the deployable script assembly for one container. It gathers script sources from every
 * registered script provider, parses each one into a syntax tree and, if the provider asks for it,
 * stamps deployment syntax on it. It then compiles all the trees together into one
 * release-optimized assembly and returns it as bytes. Two dictionaries keyed by script ID and by
 * file name keep each script compiled only once. GetScriptAssemblyPath gives the fixed file
 * location in the deployment folder, under the default script assembly name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Scripting.Services;
using Torrovio.Shared;

namespace Torrovio.Scripting.Design.Services
{
    [Torrovio.RaltaRix.Service(typeof(IDeploymentScriptAssemblyCreator), Torrovio.RaltaRix.ServiceType.DesignTime)]
    public class DeploymentScriptAssemblyCreator : IDeploymentScriptAssemblyCreator
    {
        private readonly IFileService mFileService;
        private readonly IDeploymentSyntaxService mDeploymentSyntaxService;
        private readonly ICompilationService mCompilationService;
        private readonly IScriptService mScriptService;
        private readonly IScriptProviderManager mScriptProviderManager;
        private readonly ILogger mLogger;

        public DeploymentScriptAssemblyCreator(
            IFileService fileService,
            IDeploymentSyntaxService deploymentSyntaxService,
            ICompilationService compilationService,
            IScriptService scriptService,
            IScriptProviderManager scriptProviderManager,
            ILogger logger)
        {
            mFileService = fileService;
            mDeploymentSyntaxService = deploymentSyntaxService;
            mCompilationService = compilationService;
            mScriptService = scriptService;
            mScriptProviderManager = scriptProviderManager;
            mLogger = logger;
        }

        /// <summary>
        /// Returns null when no script needed compiling, and throws when compilation fails, naming
        /// the files that have errors.
        /// </summary>
        public byte[] CreateScriptAssembly(string containerId, bool includeRootContainerScripts)
        {
            // Maps each accepted script ID to the file that supplied it, so a later provider
            // offering the same ID is skipped with a warning; syntaxMap keys the trees by file
            // name for the compiler.
            Dictionary<string, string> scriptIdToFileMap = new Dictionary<string, string>();
            Dictionary<string, SyntaxTree> syntaxMap = new Dictionary<string, SyntaxTree>();
            foreach (IScriptProvider scriptProvider in mScriptProviderManager.GetProviders())
            {
                IEnumerable<ScriptInfo> scriptInfos = scriptProvider.GetAllScriptInformation(false)
                                                                    .Where(s => s.ContainerId == containerId);

                // When containerId is null, the first filter already selects root scripts, so the
                // union is added only for a real container; it brings in root scripts not tied to
                // a component, and Union drops duplicates.
                if (includeRootContainerScripts && !string.IsNullOrEmpty(containerId))
                {
                    scriptInfos = scriptInfos.Union(scriptProvider.GetAllScriptInformation(false)
                                                                   .Where(s => s.ContainerId == null && s.AssociatedWithComponent == false));
                }

                foreach (ScriptInfo scriptInfo in scriptInfos)
                {
                    // Pre-compiled scripts are left out of the build entirely, and blank sources
                    // are skipped with a warning instead of reaching the compiler.
                    if (scriptInfo.PreCompiled)
                    {
                        mLogger.LogInformation<DeploymentScriptAssemblyCreator>(StudioLoggerConsts.SCRIPT, $"ScriptId: '{scriptInfo.ScriptId}' is pre-compiled, skipping compilation.");
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(scriptInfo.Source))
                    {
                        mLogger.LogWarning<DeploymentScriptAssemblyCreator>(StudioLoggerConsts.SCRIPT, $"ScriptId: '{scriptInfo.ScriptId}' has no source.  Will not deploy");
                        continue;
                    }

                    if (scriptIdToFileMap.TryGetValue(scriptInfo.ScriptId, out string existingScriptFile))
                    {
                        mLogger.LogWarning<DeploymentScriptAssemblyCreator>(StudioLoggerConsts.SCRIPT, $"'{scriptInfo.ScriptId}' already added using '{existingScriptFile}'. Will not compile '{scriptInfo.FileName}'");
                        continue;
                    }

                    SyntaxTree syntaxTree = mCompilationService.Parse(scriptInfo.Source);

                    // Only providers that set AddDeploymentSyntax get the extra using, ScriptId
                    // attribute and namespace added by the deployment syntax service.
                    if (scriptProvider.AddDeploymentSyntax)
                    {
                        syntaxTree = mDeploymentSyntaxService.ApplyDeploymentSyntax(scriptInfo.ScriptId, scriptInfo.FileName, syntaxTree);
                    }

                    // Add throws if two different script IDs share one file name, since only the
                    // ID is checked above.
                    syntaxMap.Add(scriptInfo.FileName, syntaxTree);
                    scriptIdToFileMap.Add(scriptInfo.ScriptId, scriptInfo.FileName);
                }
            }

            if (!syntaxMap.Any())
            {
                return null;
            }

            IEnumerable<string> references = mScriptService.GetReferencedAssemblies();

            // A blank container ID compiles under the shared script assembly name; otherwise the
            // container ID itself becomes the assembly name, e.g. container "Panel1" yields an
            // assembly named Panel1.
            string deployedScriptsAssemblyName = string.IsNullOrWhiteSpace(containerId) ? ScriptingConsts.SCRIPTS_ASSEMBLY_NAME : containerId;

            ICompileResult compileResult = mCompilationService.Emit(deployedScriptsAssemblyName,
                                                                    syntaxMap,
                                                                    references,
                                                                    OptimizationLevel.Release);

            if (compileResult.Success == false)
            {
                mLogger.LogError<DeploymentScriptAssemblyCreator>(StudioLoggerConsts.SCRIPT, "Error compiling script assembly.");

                mCompilationService.LogDiagnostics(compileResult.DiagnosticInfos);

                // Lists each file with an error-severity diagnostic only once, so "a.cs" with two
                // errors appears once in the exception message.
                IEnumerable<string> filesWithError = compileResult.DiagnosticInfos.Where(d => d.Severity == DiagnosticSeverity.Error)
                                                                                  .Select(d => d.CodeFile)
                                                                                  .Distinct();
                throw new ApplicationException("Error compiling script(s): " + string.Join(", ", filesWithError));
            }

            return compileResult.AssemblyData;
        }

        public string GetScriptAssemblyPath()
        {
            return mFileService.CombinePaths(ScriptingConsts.SCRIPTS_DEPLOYMENT_FOLDER,
                                             ScriptingConsts.SCRIPTS_ASSEMBLY_NAME + ".dll");
        }
    }
}
