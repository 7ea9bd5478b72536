/*
 * Describes a design component for serialization: its name, id and application kind, its nested
 * child controls, and the entry-point signatures of the automations scoped to it. Each public Json
 * method builds an Application through GetApplication, fills one or both of its lists with the
 * Populate helpers, and passes the object graph to the serializer service. Control lists are built
 * depth-first by recursion through the hierarchy helper. Entry-point text is produced either from
 * a loaded automation's DynamicMethodInfo or from RASL source parsed into syntax nodes. The nested
 * private classes serve only as the serialized shapes.
 */
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.DynamicMembers;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RASL.Parser.Services;
using Torrovio.RASL.Syntax;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Torrovio.Automation.Design.Services
{
    /// <summary>
    /// Transient and holds only injected services, so no state carries over between calls.
    /// </summary>
    [Service(typeof(IAutomationAIHelper), ServiceType.Transient, SupportedContainers.Studio)]
    public class AutomationAIHelper : IAutomationAIHelper
    {
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IHierarchyHelperService mHierarchyHelper;
        private readonly ISerializerService mSerializerService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
        private readonly IFileInformationService mFileInformationService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IMemberService mMemberService;
        private readonly IParser mParser;

        public AutomationAIHelper(IComponentDictionaryService componentDictionary,
            IHierarchyHelperService hierarchyHelper,
            ISerializerService serializerService,
            IComponentInfoService componentInfoService, 
            IStudioScopedAutomationHelper scopedAutomationHelper,
            IFileInformationService fileInformationService, 
            IWorkspaceIndexService workspaceIndexService, 
            IMemberService memberService,
            IParser parser)
        {
            mComponentDictionary = componentDictionary;
            mHierarchyHelper = hierarchyHelper;
            mSerializerService = serializerService;
            mComponentInfoService = componentInfoService;
            mScopedAutomationHelper = scopedAutomationHelper;
            mFileInformationService = fileInformationService;
            mWorkspaceIndexService = workspaceIndexService;
            mMemberService = memberService;
            mParser = parser;
        }

        /// <summary>
        /// Fills only PublicMethods, so ChildControls is serialized as an empty list.
        /// </summary>
        public string GetDesignComponentMethodJson(ComponentIdentity designCompId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
                throw new ArgumentNullException(nameof(designCompId));

            var application = GetApplication(designCompId, out var designComp);
            PopulatePublicMethods(designComp, application.PublicMethods);
            return mSerializerService.Serialize(application);
        }

        /// <summary>
        /// Fills only the control tree, so PublicMethods is serialized as an empty list.
        /// </summary>
        public string GetDesignComponentHierarchyJson(ComponentIdentity designCompId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
                throw new ArgumentNullException(nameof(designCompId));

            var application = GetApplication(designCompId, out var designComp);
            PopulateChildControls(designComp, application.ChildControls);
            return mSerializerService.Serialize(application);
        }

        /// <summary>
        /// Like the hierarchy form, but an unmatched control hides its whole subtree, including any
        /// matched descendants.
        /// </summary>
        public string GetDesignComponentMatchedControlsHierarchyJson(ComponentIdentity designCompId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
                throw new ArgumentNullException(nameof(designCompId));

            var application = GetApplication(designCompId, out var designComp);
            PopulateMatchedChildControls(designComp, application.ChildControls);
            return mSerializerService.Serialize(application);
        }

        /// <summary>
        /// Fills both lists on the same Application object before serializing.
        /// </summary>
        public string GetDesignComponentJson(ComponentIdentity designCompId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
                throw new ArgumentNullException(nameof(designCompId));

            var application = GetApplication(designCompId, out var designComp);
            PopulatePublicMethods(designComp, application.PublicMethods);
            PopulateChildControls(designComp, application.ChildControls);
            return mSerializerService.Serialize(application);
        }

        /// <summary>
        /// With asAppMethod set and a scoped container named App1, an automation named Login taking
        /// System.String user and returning bool yields "App1.Login(System.String user, out
        /// System.Boolean Result)". Otherwise the automation name is followed by the entry point's
        /// AliasName, for example "Login.Main(...)".
        /// </summary>
        public string GetEntryPointMethodDescription(ComponentIdentity automationId, bool asAppMethod)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
                throw new ArgumentNullException(nameof(automationId));

            var automation = mComponentDictionary.GetDesignComponent<IAutomator>(automationId);
            
            // The pattern fails both when there is no entry point and when it is not a
            // DynamicMethodInfo, and both cases throw the same exception.
            if (automation.GetEntryPointMethodInfo() is not DynamicMethodInfo entryPoint)
                throw new ApplicationException($"Automation does not have an entry point. AutomationId: {automationId}");

            string entryPointDesc;
            var parentId = mScopedAutomationHelper.GetScopedContainerId(automationId.ToString());
            // A null or empty container id falls back to the automation-name form even when
            // asAppMethod is true.
            if (asAppMethod && !string.IsNullOrEmpty(parentId))
            {
                var appName = mComponentInfoService.GetName(new ComponentIdentity(parentId));
                entryPointDesc = appName + "." + mComponentInfoService.GetName(automationId) + "(";
            }
            else
            {
                entryPointDesc = mComponentInfoService.GetName(automationId) + "." + entryPoint.AliasName + "(";
            }

            // Puts the ", " separator before every parameter except the first.
            var isFirst = true;
            foreach (var paramInfo in entryPoint.GetParameters())
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    entryPointDesc += ", ";
                }

                entryPointDesc += GetParameterDescription(paramInfo);
            }

            // A non-void return value is written as a trailing out parameter named Result,
            // preceded by a comma only if parameters were written.
            if (entryPoint.ReturnType != typeof(void))
            {
                if (!isFirst)
                {
                    entryPointDesc += ", ";
                }

                entryPointDesc += "out " + entryPoint.ReturnType.FullName + " Result";
            }

            entryPointDesc += ")";

            return entryPointDesc;
        }

        /// <summary>
        /// Parses RASL source and returns null when it holds no entry point. The text starts with
        /// the entry point's identifier only and has no return part, for example "Run(System.String
        /// user)".
        /// </summary>
        public string GetEntryPointMethodDescription(string rasl)
        {
            if (string.IsNullOrEmpty(rasl))
                throw new ArgumentNullException(nameof(rasl));

            var automationSyntax = mParser.Parse(rasl, true);
            var entryPointSyntax = automationSyntax.SyntaxParts.OfType<EntryPointSyntax>().FirstOrDefault();
            if (entryPointSyntax == null)
                return null;

            var entryPointDesc = entryPointSyntax.Identifier.Value + "(";

            var isFirst = true;
            // Only ParameterDeclarationSyntax children count, so other parts of the parameter list
            // add nothing.
            foreach (var parameterSyntax in entryPointSyntax.ParameterList.SyntaxParts.OfType<ParameterDeclarationSyntax>())
            {
                if (isFirst)
                {
                    isFirst = false;
                }
                else
                {
                    entryPointDesc += ", ";
                }

                entryPointDesc += GetParameterDescription(parameterSyntax);
            }

            entryPointDesc += ")";

            return entryPointDesc;
        }

        /// <summary>
        /// Returns the design component through the out parameter so callers can walk its children
        /// and scoped automations without a second lookup.
        /// </summary>
        private Application GetApplication(ComponentIdentity designCompId, out IDesignComponent designComp)
        {
            designComp = mComponentDictionary.GetDesignComponent(designCompId);
            var application = new Application
            {
                ApplicationName = designComp.Name,
                ApplicationId = designCompId.ToString(),
                ApplicationType = GetApplicationType(designComp)
            };
            return application;
        }

        /// <summary>
        /// Depth-first: each child's Control is added to the parent's list before its own children
        /// are filled into its ChildControls. Order follows GetChildren.
        /// </summary>
        private void PopulateChildControls(IComponent parentComp, List<Control> controls)
        {
            mHierarchyHelper.GetChildren(parentComp).ForEach(childComp =>
            {
                var ctrl = new Control 
                { 
                    ControlName = mComponentInfoService.GetName(childComp),
                    TypeName = childComp.GetType().Name
                };
                controls.Add(ctrl);
                PopulateChildControls(childComp, ctrl.ChildControls);
            });
        }
        
        private void PopulateMatchedChildControls(IComponent parentComp, List<Control> controls)
        {
            mHierarchyHelper.GetChildren(parentComp).ForEach(childComp =>
            {
                // Only children that implement IMatchStatusControl and report IsMatched are kept
                // or descended into.
                if (childComp is IMatchStatusControl matchStatusControl && matchStatusControl.IsMatched)
                {
                    var ctrl = new Control
                    {
                        ControlName = mComponentInfoService.GetName(childComp),
                        TypeName = childComp.GetType().Name
                    };
                    controls.Add(ctrl);
                    PopulateMatchedChildControls(childComp, ctrl.ChildControls);
                }
            });
        }

        private void PopulatePublicMethods(IDesignComponent designComp, List<PublicMethod> publicMethods)
        {
            // An automation id is skipped when it has no workspace file, no design component, or
            // no DynamicMethodInfo entry point.
            var scopedAutomationIds = mScopedAutomationHelper.GetScopedAutomationIds(designComp, false);
            foreach (var automationId in scopedAutomationIds)
            {
                var fileInformation = mWorkspaceIndexService.GetFileById(automationId);
                if (fileInformation == null) continue;
                var automId = new ComponentIdentity(automationId);
                var automationComp = mComponentDictionary.GetDesignComponent(automId);
                if (automationComp == null) continue;
                if (mMemberService.GetEntryPointMethod(automationComp) is not DynamicMethodInfo entryPoint) continue;
                var automationName = mComponentInfoService.GetAlias(automId);
                // Unlike GetEntryPointMethodDescription, the return part is always appended and
                // every parameter is followed by ", ". An alias Login with one parameter
                // System.String user returning bool gives "Login(System.String user, out
                // System.Boolean Result)".
                StringBuilder sb = new StringBuilder($"{automationName}(");
                var parameters = entryPoint.GetParameters();
                foreach (var parameter in parameters)
                {
                    string? cparameterAlias = (parameter as DynamicParameterInfo)?.AliasName;
                    // A parameter alias that is null or whitespace falls back to the reflected
                    // parameter name.
                    string parameterName = string.IsNullOrWhiteSpace(cparameterAlias) ? parameter.Name : cparameterAlias;
                    // Any parameter not flagged IsIn is written with an out prefix.
                    if (!parameter.IsIn)
                        sb.Append("out ");
                    sb.Append($"{parameter.ParameterType} {parameterName}, ");
                }

                sb.Append($"out {entryPoint.ReturnType.ToString()} Result)");

                // The description is read from the automation's file in the workspace, found
                // through its path.
                publicMethods.Add(new PublicMethod { Name = automationName, Signature = sb.ToString(), Description = mFileInformationService.GetFileDescription(fileInformation.Path) });
            }
        }

        private string GetParameterDescription(ParameterInfo paramInfo)
        {
            // For an in parameter the string starts as null, and += on a null string yields just
            // the appended text.
            var parameterDesc = paramInfo.IsIn ? null : "out ";
            var parameterAlias = (paramInfo as DynamicParameterInfo)?.AliasName;
            var parameterName = string.IsNullOrWhiteSpace(parameterAlias) ? paramInfo.Name : parameterAlias;
            parameterDesc += $"{paramInfo.ParameterType} {parameterName}";
            return parameterDesc;
        }

        private string GetParameterDescription(ParameterDeclarationSyntax paramSyntax)
        {
            // Any modifier keyword, whatever it is, is rendered as "out ".
            var parameterDesc = paramSyntax.ModifierKeyword == null ? null : "out ";
            var parameterName = paramSyntax.ParameterName.Value;
            parameterDesc += paramSyntax.ParameterTypeName.Value + " " + parameterName;
            return parameterDesc;
        }

        /// <summary>
        /// Checks run in order. Web and IE adapters both map to "WebApp", and any component
        /// matching none of the adapter kinds gets "None".
        /// </summary>
        private string GetApplicationType(IDesignComponent designComp)
        {
            if (mComponentInfoService.IsDesignComponentKind(designComp, DesignComponentKind.Adapter, DesignComponentSubKind.WindowsAdapter))
                return "WindowsApp";
            if (mComponentInfoService.IsDesignComponentKind(designComp, DesignComponentKind.Adapter, DesignComponentSubKind.WebAdapter)
                || mComponentInfoService.IsDesignComponentKind(designComp, DesignComponentKind.Adapter, DesignComponentSubKind.IEAdapter))
                return "WebApp";
            if (mComponentInfoService.IsDesignComponentKind(designComp, DesignComponentKind.Adapter, DesignComponentSubKind.TextAdapter))
                return "TextApp";
            return "None";
        }

        /// <summary>
        /// The serialized shape. Its list properties are get-only and created up front, so the
        /// Populate helpers add to them directly.
        /// </summary>
        private class Application
        {
            public string ApplicationName { get; set; }
            public string ApplicationId { get; set; }
            public string ApplicationType { get; set; }
            public List<PublicMethod> PublicMethods { get; } = new List<PublicMethod>();
            public List<Control> ChildControls { get; } = new List<Control>();
        }

        /// <summary>
        /// Nests recursively through ChildControls to mirror the component hierarchy.
        /// </summary>
        private class Control 
        { 
            public string ControlName { get; set; }
            public string TypeName { get; set; }
            public List<Control> ChildControls { get; } = new List<Control>();
        }
        
        /// <summary>
        /// One entry per scoped automation, holding its alias, the built signature text and its
        /// file description.
        /// </summary>
        private class PublicMethod 
        { 
            public string Name { get; set; }
            public string Signature { get; set; }
            public string Description { get; set; }
        }
    }
}
