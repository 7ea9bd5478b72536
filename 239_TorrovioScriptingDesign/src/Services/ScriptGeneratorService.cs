/*
 * Turns a code snippet into a new script component in the global container. TryGenerateScript
 * requires the snippet to parse with at least one class and one method, derives a unique component
 * name from the class name, then creates the Script component and its .cs dependency file on the
 * UI thread. The snippet's missing usings and first method are merged into the template file
 * written for that component. The result is saved, registered with the script service and opened
 * in a designer. Failures after the argument check are logged and reported as false.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Torrovio.RaltaRix;
using static Torrovio.Design.StudioLoggerConsts;
using AL = RaltaRix.DynamicMembers;
using IExSvc = Torrovio.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.Scripting.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Scripting.Design.Services {
    [Service(typeof(IExSvc.IScriptGeneratorService), ServiceType.Singleton, SupportedContainers.Designer | SupportedContainers.Studio)]
    public class ScriptGeneratorService : IExSvc.IScriptGeneratorService {
        #region Fields

        private readonly IGlobalContainerChangeServiceFactory mGlobalContainerChangeServiceFactory;
        private readonly IWorkspaceFileDependencyService mWorkspaceFileDependencyService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IFileService mFileService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IScriptService mScriptService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly ICompilationService mCompilationService;
        private readonly IMessageService mMessageService;
        private readonly IGlobalContainerHelper mGlobalContainerHelper;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IHierarchyHelperService mHierarchyHelper;
        private readonly ILogger mLogger;
        private readonly IUIThreadInvoker mUiThreadInvoker;

        #endregion

        #region Constructors

        /// <summary>  
        /// Initializes a new instance of the <see cref="ScriptGeneratorService"/> class.
        /// </summary>
        /// <param name="globalContainerChangeServiceFactory">The <see cref="IGlobalContainerChangeServiceFactory"/> to use.</param>
        /// <param name="workspaceFileDependencyService">The <see cref="IWorkspaceFileDependencyService"/> to use.</param>
        /// <param name="uiThreadInvoker">The <see cref="IUIThreadInvoker"/> to use.</param>
        /// <param name="componentInfoService">The <see cref="IComponentInfoService"/> to use.</param>
        /// <param name="fileService">The <see cref="IFileService"/> to use.</param>
        /// <param name="designerIndexService">The <see cref="IDesignerIndexService"/> to use.</param>
        /// <param name="scriptService">The <see cref="IScriptService"/> to use.</param>
        /// <param name="workspaceIndexService">The <see cref="IWorkspaceIndexService"/> to use.</param>
        /// <param name="compilationService">The <see cref="ICompilationService"/> to use.</param>
        /// <param name="messageService">The <see cref="IMessageService"/> to use.</param>
        /// <param name="globalContainerHelper">The <see cref="IGlobalContainerHelper"/> to use.</param>
        /// <param name="componentDictionary">The <see cref="IComponentDictionaryService"/> to use.</param>
        /// <param name="hierarchyHelper">The <see cref="IHierarchyHelperService"/> to use.</param>
        /// <param name="logger">The <see cref="ILogger"/> to use.</param>
        public ScriptGeneratorService(IGlobalContainerChangeServiceFactory globalContainerChangeServiceFactory, IWorkspaceFileDependencyService workspaceFileDependencyService, IUIThreadInvoker uiThreadInvoker, IComponentInfoService componentInfoService, IFileService fileService, IDesignerIndexService designerIndexService, IScriptService scriptService, IWorkspaceIndexService workspaceIndexService, ICompilationService compilationService, IMessageService messageService, IGlobalContainerHelper globalContainerHelper, IComponentDictionaryService componentDictionary, IHierarchyHelperService hierarchyHelper, ILogger logger) {
            this.mGlobalContainerChangeServiceFactory = globalContainerChangeServiceFactory;
            this.mWorkspaceFileDependencyService = workspaceFileDependencyService;
            this.mUiThreadInvoker = uiThreadInvoker;
            this.mComponentInfoService = componentInfoService;
            this.mFileService = fileService;
            this.mDesignerIndexService = designerIndexService;
            this.mScriptService = scriptService;
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mCompilationService = compilationService;
            this.mMessageService = messageService;
            this.mGlobalContainerHelper = globalContainerHelper;
            this.mComponentDictionary = componentDictionary;
            this.mHierarchyHelper = hierarchyHelper;
            this.mLogger = logger;
        }

        #endregion

        public bool TryGenerateScript(string code, out string scriptFilePath) {
            // This check sits outside the try block, so blank input throws to the caller instead
            // of returning false.
            if (String.IsNullOrWhiteSpace(code)) {
                throw new ArgumentNullException(nameof(code));
            }

            // Once the file is created below, scriptFilePath keeps that path even if a later step
            // throws and false is returned.
            scriptFilePath = null;
            try {
                mLogger.LogInformation<ScriptGeneratorService>(Torrovio.Design.StudioLoggerConsts.AI, "Script generator verifying code...");
                // Invalid code is the only failure that also shows a message to the user;
                // exceptions caught below are only logged.
                if (!VerifyScript(code, out var newScriptUniqueNameBase, out var receivedCodeRoot, out var receivedMethod)) {
                    mLogger.LogError<ScriptGeneratorService>(SCRIPT, "Invalid code received.");
                    mLogger.LogDebug<ScriptGeneratorService>(SCRIPT, $"Code:\n{code}");
                    mMessageService.ShowError("Invalid code received.");
                    return false;
                }

                mLogger.LogInformation<ScriptGeneratorService>(Torrovio.Design.StudioLoggerConsts.AI, "Script generator creating script component...");
                IComponent newScriptComponent = null;
                // The name must be unique among the global container's children before the
                // component is created with it.
                var scriptUniqueName = GetUniqueName(newScriptUniqueNameBase);
                var globalContainerChangeService = mGlobalContainerChangeServiceFactory.CreateGlobalContainerChangeService(false);
                // Script component needs to be created on the UI thread, run this code on the UI thread.
                mUiThreadInvoker.Invoke(() => {
                    newScriptComponent = globalContainerChangeService.CreateComponent(typeof(Script), scriptUniqueName);
                });

                mLogger.LogInformation<ScriptGeneratorService>(Torrovio.Design.StudioLoggerConsts.AI, "Script generator creating script file...");
                var newScriptComponentId = mComponentInfoService.GetUniqueId(newScriptComponent);
                string scriptFile = null;
                // Script file needs to be created on the UI thread, run this code on the UI thread.
                mUiThreadInvoker.Invoke(() => {
                    // The component id's ParentId and ChildId locate the dependency file, which is
                    // created with a .cs extension.
                    scriptFile = mWorkspaceFileDependencyService.AddDependencyById(newScriptComponentId.ParentId.ToString(), newScriptComponentId.ChildId.ToString(), ".cs", "6000"); 
                });

                scriptFilePath = scriptFile;

                mLogger.LogInformation<ScriptGeneratorService>(Torrovio.Design.StudioLoggerConsts.AI, "Script generator cleaning up script code...");
                // The template content comes from the file just created, so file creation must
                // finish before this merge.
                string finalScriptCode = InsertCodeIntoScriptTemplate(scriptFilePath, receivedCodeRoot, receivedMethod);

                mLogger.LogInformation<ScriptGeneratorService>(Torrovio.Design.StudioLoggerConsts.AI, $"Script code successfully finalized. File: '{scriptFilePath}'.");
                mLogger.LogDebug<ScriptGeneratorService>(SCRIPT, $"Code:\n{code}");
                // The script is registered under the component's unique id string, the same id the
                // dependency file was created from.
                OpenScript(newScriptComponentId.ToString(), scriptFilePath, finalScriptCode);
                return true;
            } catch (Exception ex) {
                mLogger.LogError<ScriptGeneratorService>(SCRIPT, ex, "Error occurred while generating script.");
                return false;
            }
        }

        /// <summary>
        /// Takes the first class and the first method in document order; the method does not have
        /// to belong to that class. A parse exception or a null tree makes it return false with all
        /// outputs null.
        /// </summary>
        private bool VerifyScript(string code, out string scriptName, out SyntaxTree syntaxTree, out MethodDeclarationSyntax methodSyntax) {
            try {
                syntaxTree = mCompilationService.Parse(code);
                var classSyntax = syntaxTree?.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>().FirstOrDefault();
                methodSyntax = syntaxTree?.GetRoot().DescendantNodes().OfType<MethodDeclarationSyntax>().FirstOrDefault();

                scriptName = classSyntax?.Identifier.Text;
                return classSyntax != null && methodSyntax != null && scriptName != null;
            } catch {
                scriptName = null;
                syntaxTree = null;
                methodSyntax = null;
                return false;
            }
        }

        /// <summary>
        /// Names are checked against Site.Name of every child of the global container. Example:
        /// with base "Foo" and children "Foo" and "Foo1", the loop tries Foo1 and then settles on
        /// Foo2.
        /// </summary>
        private string GetUniqueName(string baseScriptName) {
            var id = mGlobalContainerHelper.GetGlobalContainerId(true);
            var globalContainer = mComponentDictionary.GetDesignComponent(id, true);
            var components = mHierarchyHelper.GetAllChildren(globalContainer);
            if (!components.Any(c => c.Site.Name == baseScriptName)) {
                // No name conflict, return original name.
                return baseScriptName;
            }

            // Keep incrementing until we find a unique name.
            var iteration = 0;
            string finalName;
            do {
                iteration++;
                finalName = $"{baseScriptName}{iteration}";
            } while (components.Any(c => c.Site.Name == finalName));

            return finalName;
        }

        /// <summary>
        /// Rewrites the template file in place and returns the written text, which OpenScript then
        /// uses as the script's initial code.
        /// </summary>
        private string InsertCodeIntoScriptTemplate(string scriptFilePath, SyntaxTree receivedCodeRoot, MethodDeclarationSyntax receivedMethod) {
            var templateScriptCode = mFileService.ReadAllText(scriptFilePath);
            var root = (CompilationUnitSyntax)mCompilationService.Parse(templateScriptCode).GetRoot();

            var existingUsings = root.DescendantNodes().OfType<UsingDirectiveSyntax>();
            var receivedUsings = receivedCodeRoot.GetRoot().DescendantNodes().OfType<UsingDirectiveSyntax>();
            foreach (var receivedUsing in receivedUsings) {
                string usingName = receivedUsing.WithoutTrailingTrivia().Name.GetText().ToString();
                // Usings are compared by the text of their name only, with trailing trivia
                // stripped, so an alias or static using matches any plain using of the same name.
                if (!existingUsings.Any(u => u.WithoutTrailingTrivia().Name.GetText().ToString() == usingName)) {
                    root = root.AddUsings(receivedUsing);
                }
            }

            // First throws if the template has no method; TryGenerateScript catches that and
            // returns false.
            var existingMethod = root.DescendantNodes().OfType<MethodDeclarationSyntax>().First();
            var leadingTrivia = existingMethod.GetLeadingTrivia();
            if (leadingTrivia.Any()) {
                // Drops the last leading trivia item of the template method, which for an indented
                // method is the whitespace right before it, then appends the snippet method's own
                // leading trivia.
                leadingTrivia = leadingTrivia.RemoveAt(leadingTrivia.Count - 1);
            }

            leadingTrivia = leadingTrivia.AddRange(receivedMethod.GetLeadingTrivia());
            // Keeps the snippet method's trailing trivia and appends the template method's, so the
            // text after the method in the template is preserved.
            var trailingTrivia = receivedMethod.GetTrailingTrivia().AddRange(existingMethod.GetTrailingTrivia());
            receivedMethod = receivedMethod.WithLeadingTrivia(leadingTrivia);
            receivedMethod = receivedMethod.WithTrailingTrivia(trailingTrivia);

            // existingMethod was looked up after the usings were added because ReplaceNode needs a
            // node from this same root; a node from the earlier tree would not be found.
            root = root.ReplaceNode(existingMethod, receivedMethod);

            var scriptText = root.SyntaxTree.ToString();
            mFileService.WriteAllText(scriptFilePath, scriptText);

            return scriptText;
        }

        private void OpenScript(string scriptId, string path, string code) {
            // The code is registered with the script service before the designer opens, and the
            // index lookup below must already know the newly created file.
            mScriptService.InitializeScript(scriptId, code);

            var fileInfo = mWorkspaceIndexService.GetFile(path);

            // Open document needs to be run on the UI thread.
            mUiThreadInvoker.Invoke(() => {
                mDesignerIndexService.OpenDesigner(fileInfo.Id, true);
            });
        }
    }
}
