/*
 * Fills in operation models for blocks connected to a component's property or method. Its service
 * attribute registers it under IPropertyMethodOperationCreator as a singleton for page containers.
 * CanHandleBlock and GetOperationType classify these two block kinds. CompleteOperationModel then
 * refines the model step by step. It names unresolved and non-design components, resolves the
 * first member prototype to a reflected member, and retypes two cases. Methods of automations
 * become Automation operations, and members of scoped containers become ApplicationMethod
 * operations carrying the automation identity that runs them.
 */
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Core.ScopedMembers.MemberInfos;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;
using RaltaRix.Automation;
using RaltaRix.Reflection;
using System;
using System.ComponentModel;
using System.Linq;

namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    [Torrovio.RaltaRix.Service(typeof (IPropertyMethodOperationCreator), ServiceType.Singleton, SupportedContainers.Page)]
    public class PropertyMethodOperationCreator : BaseOperationCreator, IPropertyMethodOperationCreator, IOperationCreator
    {
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IMemberService mMemberService;

        /// <summary>
        /// The base class receives the info service and the dictionary as well; this class keeps
        /// its own references to use in CompleteOperationModel.
        /// </summary>
        public PropertyMethodOperationCreator(
          IComponentInfoService componentInfoService,
          IStudioScopedAutomationHelper scopedAutomationHelper,
          IComponentDictionaryService componentDictionary,
          IMemberService memberService)
          : base(componentInfoService, componentDictionary)
        {
            this.mComponentInfoService = componentInfoService;
            this.mScopedAutomationHelper = scopedAutomationHelper;
            this.mComponentDictionary = componentDictionary;
            this.mMemberService = memberService;
        }

        public override bool CanHandleBlock(ConnectionBlockModel block)
        {
            if (block == null)
                throw new ArgumentNullException(nameof (block));
            // The type match is exact, so blocks whose type derives from these two are not
            // accepted.
            return block.ConnectableType == typeof (ConnectableMethod) || block.ConnectableType == typeof (ConnectableProperties);
        }

        public override OperationType GetOperationType(ConnectionBlockModel block)
        {
            if (block == null)
                throw new ArgumentNullException(nameof (block));
            if (block.ConnectableType == typeof (ConnectableProperties))
                return OperationType.Property;
            if (block.ConnectableType == typeof (ConnectableMethod))
                return OperationType.Method;
            // Any block that CanHandleBlock would reject ends up here.
            throw new NotImplementedException("Unexpected ConnectableType " + block.ConnectableType?.FullName);
        }

        public override OperationModel CompleteOperationModel(
          ConnectionBlockModel block,
          OperationModel operationModel)
        {
            if (block == null)
                throw new ArgumentNullException(nameof (block));
            if (operationModel == null)
                throw new ArgumentNullException(nameof (operationModel));
            // Only the first prototype is considered; it is null when the model has none.
            MemberPrototype memberPrototype = operationModel.MemberPrototypes.FirstOrDefault();
            IComponent component;
            // A component missing from the dictionary gets only a fallback name and description
            // taken from the block, with no member lookup.
            if (!this.mComponentDictionary.TryGet(block.InstanceUniqueId, out component))
            {
                operationModel.InstanceName = block.ComponentName;
                operationModel.Description = memberPrototype?.MemberName;
                return operationModel;
            }
            // A non-design component takes the block's instance name, or the component's alias
            // when that name is blank, and is not retyped.
            if (!this.mComponentInfoService.IsDesignComponent(block.InstanceUniqueId))
            {
                operationModel.InstanceName = string.IsNullOrWhiteSpace(block.InstanceName) ? this.mComponentInfoService.GetAlias(component) : block.InstanceName;
                return operationModel;
            }
            // Stays null when there is no prototype or when the lookup finds no matching member.
            System.Reflection.MemberInfo memberInfo = null;
            if (memberPrototype != null)
            {
                memberInfo = this.mMemberService.GetMember(memberPrototype.MemberName, memberPrototype.MemberType, component, MemberFlags.All).FirstOrDefault<System.Reflection.MemberInfo>();
                // An existing MatchingMember is kept; only an empty one is filled.
                if (memberPrototype.MatchingMember == (System.Reflection.MemberInfo) null)
                    memberPrototype.MatchingMember = memberInfo;
            }
            // A method on an automation-kind design component becomes an Automation operation that
            // points at the component itself. This check runs before the scoped-container check,
            // so it takes precedence.
            if (operationModel.OperationType == OperationType.Method && this.mComponentInfoService.IsDesignComponentKind(block.InstanceUniqueId, DesignComponentKind.Automation))
            {
                operationModel.AutomationId = block.InstanceUniqueId;
                operationModel.OperationType = OperationType.Automation;
                return operationModel;
            }
            // Every member of a scoped container becomes an ApplicationMethod, even when it is
            // neither an entry point nor a scoped property.
            if (this.mScopedAutomationHelper.IsScopedContainer(block.InstanceUniqueId.ToString()))
            {
                operationModel.OperationType = OperationType.ApplicationMethod;
                if (memberInfo is EntryPointMethodInfo pointMethodInfo)
                {
                    operationModel.AutomationId = pointMethodInfo.EntryPointAutomationId;
                    return operationModel;
                }
                // The setter's automation is chosen when any input link carries execution,
                // otherwise the getter's when an output link does. If neither does, AutomationId
                // is left unchanged.
                if (memberInfo is ScopedPropertyInfo scopedPropertyInfo)
                {
                    if (block.InputLinks.Any<LinkModel>(l => l.IsExecutionLink))
                        operationModel.AutomationId = scopedPropertyInfo.SetterAutomationId;
                    else if (block.OutputLinks.Any<LinkModel>(l => l.IsExecutionLink))
                        operationModel.AutomationId = scopedPropertyInfo.GetterAutomationId;
                }
            }
            return operationModel;
        }
    }
}
