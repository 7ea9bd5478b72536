/*
 * Listens for script edits and turns changes to a script class's public instance methods into
 * member-change notifications. Initialize hooks ScriptModified, and the handler ignores scripts
 * whose provider does not modify members. It first compares the first class declaration of the old
 * and new syntax trees and stops if the public method declarations are equivalent; otherwise it
 * reflects over the old and freshly compiled types. Methods are paired in passes: exact name and
 * signature (no event), same name (changed), same signature under another name (renamed). Any old
 * method left over is reported removed. Each pass deletes paired methods from both lists, so later
 * passes only see what earlier ones left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis.CSharp.Syntax; 
using AutomationLib = RaltaRix;
using IExSvc = Torrovio.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Scripting.Design.Services {
    [Service(typeof(IScriptChangeMonitor), ServiceType.Transient, SupportedContainers.Designer)]
    public class ScriptChangeMonitor : IScriptChangeMonitor, IStartupInitialization {
        #region Fields 

        private readonly IScriptService mScriptService;
        private readonly AutomationLib.DynamicMembers.IMemberChangeService mMemberChangeService;
        private readonly IScriptProviderManager mScriptProviderManager;

        #endregion
        #region Constructors 
        /// <summary>  
        /// Initializes a new instance of the <see cref="ScriptChangeMonitor"/> class.
        /// </summary>
        /// <param name="scriptService">The <see cref="IScriptService"/> to use.</param>
        /// <param name="memberChangeService">The <see cref="AutomationLib.DynamicMembers.IMemberChangeService"/> to use.</param>
        /// <param name="scriptProviderManager">The <see cref="IScriptProviderManager"/> to use.</param>
        public ScriptChangeMonitor(IScriptService scriptService, AutomationLib.DynamicMembers.IMemberChangeService memberChangeService, IScriptProviderManager scriptProviderManager) {
            this.mScriptService = scriptService;
            this.mMemberChangeService = memberChangeService;
            this.mScriptProviderManager = scriptProviderManager;
        }
        #endregion
        #region Methods 

        /// <summary>  
        /// Initializes this instance.
        /// </summary>
        public void Initialize() {
            // Each call adds another handler, so calling Initialize twice would raise every member
            // notification twice.
            this.mScriptService.ScriptModified += ScriptService_ScriptModified;
        }

        private void ScriptService_ScriptModified(object sender, ScriptChangeEventArgs e) {
            var provider = this.mScriptProviderManager.GetProvider(e.ScriptId);
            if (!provider.ModifiesMembers) {
                return;
            }

            // Only the first class in document order is compared, including a nested class if it
            // comes first; any other classes in the file are ignored.
            var newScriptClassDeclaration = e.NewSyntaxTree.GetRoot().DescendantNodes().FirstOrDefault(n => n is ClassDeclarationSyntax) as ClassDeclarationSyntax;
            var oldScriptClassDeclaration = e.OldSyntaxTree.GetRoot().DescendantNodes().FirstOrDefault(n => n is ClassDeclarationSyntax) as ClassDeclarationSyntax;

            // IsEquivalentTo compares whole declarations, bodies included, so a body-only edit
            // still falls through to the reflection passes, where the exact-match pass absorbs it
            // and no event is raised.
            if (ClassesMatch(newScriptClassDeclaration, oldScriptClassDeclaration)) {
                // If the classes match exactly, then the user didn't modify anything.
                return;
            }

            // The old type comes from the event while the new one is compiled now; both are
            // filtered identically below so the passes compare like with like.
            var newType = this.mScriptService.GetScriptType(e.ScriptId, true);
            var oldType = e.OldType;

            // DeclaredOnly, Instance and Public exclude inherited, static and non-public methods,
            // so changes to those never produce notifications.
            var newMethodInfos = new List<MethodInfo>(newType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public));
            var oldMethodInfos = new List<MethodInfo>(oldType.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public));

            // Loops over an array snapshot because the lists shrink inside the loop. Example: old
            // {Run(int), Stop()} and new {Run(int), Halt()}: this pass pairs Run, the name pass
            // finds nothing, and the rename pass pairs Halt with Stop.
            var unchangedMethodInfos = newMethodInfos.ToArray();
            for (var i = 0; i < unchangedMethodInfos.Length; i++) {
                var newMethodInfo = unchangedMethodInfos[i];
                var oldMethodInfo = oldMethodInfos.FirstOrDefault(m => ExactMatch(newMethodInfo, m));
                if (oldMethodInfo != null) {
                    newMethodInfos.Remove(newMethodInfo);
                    oldMethodInfos.Remove(oldMethodInfo);
                }
            }

            // Unhandled cases:
            // - Renamed method with changed returntype and parameters
            // - Method renturn type changed and removed a specific parameter
            // - Removed method and added a new one with the same parameters

            var matchedMethodInfos = newMethodInfos.ToArray();
            for (var i = 0; i < matchedMethodInfos.Length; i++) {
                var newMethodInfo = matchedMethodInfos[i];
                // Pairs by name alone, so with overloads the first remaining old method of that
                // name is chosen regardless of parameters.
                var oldMethodInfo = oldMethodInfos.FirstOrDefault(m => m.Name == newMethodInfo.Name);
                if (oldMethodInfo != null) {
                    // Method was either:
                    // 1. changed return type, the user didn't change anyting and just return the same value
                    // 2. changed parameters
                    mMemberChangeService.OnMemberChanged(newMethodInfo, oldMethodInfo, new AutomationLib.Design.ComponentIdentity(e.ScriptId));
                    newMethodInfos.Remove(newMethodInfo);
                    oldMethodInfos.Remove(oldMethodInfo);
                }
            }

            var renamedMethodInfos = newMethodInfos.ToArray();
            for (var i = 0; i < renamedMethodInfos.Length; i++) {
                var newMethodInfo = renamedMethodInfos[i];
                // When several leftover old methods share the new method's signature, the first in
                // list order is taken as the rename source.
                var oldMethodInfo = oldMethodInfos.FirstOrDefault(m => SignaturesMatch(newMethodInfo, m)); // Ignore the method name.
                if (oldMethodInfo != null) {
                    mMemberChangeService.OnMemberRenamed(oldMethodInfo.Name, newMethodInfo.Name, newMethodInfo, oldMethodInfo, new AutomationLib.Design.ComponentIdentity(e.ScriptId));
                    newMethodInfos.Remove(newMethodInfo);
                    oldMethodInfos.Remove(oldMethodInfo);
                }
            }

            // New methods still unpaired at this point raise no event; only leftover old methods
            // are reported, each as removed.
            foreach (var oldMethodInfo in oldMethodInfos) {
                mMemberChangeService.OnMemberRemoved(oldMethodInfo, new AutomationLib.Design.ComponentIdentity(e.ScriptId), null);
            }
        }

        /// <summary>
        /// Only method declarations carrying a public modifier are kept; fields, properties and
        /// non-public methods are ignored, so editing them alone counts as no change.
        /// </summary>
        private bool ClassesMatch(ClassDeclarationSyntax class1, ClassDeclarationSyntax class2) {
            //  Get all the public methods.
            var class1MethodsAndFields = class1.Members.Where(member => member is MethodDeclarationSyntax m && m.Modifiers.Any(m => m.ValueText == "public"));
            var class2MethodsAndFields = class2.Members.Where(member => member is MethodDeclarationSyntax m && m.Modifiers.Any(m => m.ValueText == "public"));

            // If the count for both class is not the same, definitely something has changed.
            if (class1MethodsAndFields.Count() != class2MethodsAndFields.Count()) {
                return false;
            }

            // Compare the syntax for all the methods.
            foreach (var method in class1MethodsAndFields) {
                // Each method of class1 only needs some equivalent in class2, not a one-to-one
                // pairing; the count check above limits mismatches that this allows.
                if (!class2MethodsAndFields.Any(m => method.IsEquivalentTo(m))) {
                    return false;
                }
            }

            // Class definitions are exactly equal.
            return true;
        }

        private bool ExactMatch(MethodInfo methodInfo1, MethodInfo methodInfo2) {
            // Ordinal, case-sensitive name comparison; a case-only rename fails here and is left
            // to the later passes.
            if (methodInfo1.Name != methodInfo2.Name) {
                return false;
            }

            // Method name is equal, check the rest of the signature.
            return SignaturesMatch(methodInfo1, methodInfo2);
        }

        private bool SignaturesMatch(MethodInfo methodInfo1, MethodInfo methodInfo2) {
            // Types are compared as Type objects, so a type must resolve to the same runtime Type
            // in the old and new assemblies to count as equal.
            if (methodInfo1.ReturnType != methodInfo2.ReturnType) {
                return false;
            }

            var method1Params = methodInfo1.GetParameters();
            var method2Params = methodInfo2.GetParameters();

            // Number of parameters must be equal.
            if (method1Params.Length != method2Params.Length) {
                return false;
            }

            // All parameters must match their types.
            for (int i = 0; i < method1Params.Length; i++) {
                if (!ParametersMatch(method1Params[i], method2Params[i])) {
                    return false;
                }
            }

            // Exact Match.
            return true;
        }

        private bool ParametersMatch(ParameterInfo paramInfo1, ParameterInfo paramInfo2) {
            if (paramInfo1.ParameterType != paramInfo2.ParameterType) {
                return false;
            }
            // Ref and out parameters share the same by-reference ParameterType, so IsOut is what
            // tells them apart.
            if (paramInfo1.IsOut != paramInfo2.IsOut) {
                return false;
            }

            return true;
        }
        #endregion
    }
}
