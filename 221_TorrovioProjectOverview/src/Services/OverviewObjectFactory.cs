/*
 * Turns operation models into diagram blocks and builds the links between them. CreateNode creates
 * an OverviewBlock and fills its fittings, which are name/value rows, according to the operation
 * type. Parameter values come from member prototypes, decrypted default values, or a fixed masking
 * text when data is marked sensitive. Method and Automation blocks also get a "Result" fitting
 * from the live component's dynamic members. CreateLink builds a link and gives special connector
 * placement to the completed event of a ParallelProcess.
 */
using System.ComponentModel;
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.Automation.Services;
using RaltaRix.Controls.Threading;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.ProjectOverview.Models;
using Telerik.Windows.Diagrams.Core;

namespace Torrovio.ProjectOverview.Services;

/// <summary>
/// This class is responsible for creating <see cref="OverviewBlock"/>s from <see cref="OperationModel"/>s and
/// <see cref="OverviewLink"/>s from <see cref="LinkOverviewModel"/>s.
/// </summary>
[Service(
    typeof(IOverviewObjectFactory),
    ServiceType.Component,
    SupportedContainers.Studio)]
public class OverviewObjectFactory : IOverviewObjectFactory
{
    #region Fields

    /// <summary>
    /// Used only to find the live component whose dynamic members may add a Result fitting.
    /// </summary>
    private readonly IComponentDictionaryService mComponentDictionary;
    /// <summary>
    /// Turns a Property operation's DefaultValues string into a lookup keyed by member name.
    /// </summary>
    private readonly IPropertyValueDecryptorService mPropertyValueDecryptorService;

    #endregion

    #region Constructor
    /// <summary>
    /// The constructor.
    /// </summary>
    public OverviewObjectFactory(IComponentDictionaryService componentDictionary, IPropertyValueDecryptorService propertyValueDecryptorService)
    {
        mComponentDictionary = componentDictionary;
        mPropertyValueDecryptorService = propertyValueDecryptorService;
    }

    #endregion

    #region IOverviewObjectFactory Implementation

    /// <see cref="IOverviewObjectFactory.CreateNode"/>
    public OverviewBlock CreateNode(OperationModel operationModel)
    {
        if (operationModel == null)
        {
            throw new ArgumentNullException(nameof(operationModel));
        }

        // Operation types without a case below, such as Comparison, get a block with no fittings.
        var shape = new OverviewBlock(operationModel);
        switch (operationModel.OperationType)
        {
            case OperationType.Method:
                // Only the first prototype is read. An empty list leaves only the dynamic member
                // fittings.
                var method = operationModel.MemberPrototypes.FirstOrDefault();
                var parameterPrototypes = method?.Signature?.ParameterPrototype;
                if (parameterPrototypes != null)
                {
                    foreach (ParameterPrototype param in parameterPrototypes)
                    {
                        // A parameter flagged IsThis is the receiver and gets no fitting.
                        if (param.IsThis)
                        {
                            continue;
                        }
                        // The sensitive flag masks every parameter of the method, not only
                        // selected ones.
                        string? parameterValue = operationModel.IsSensitive ? "🔒 Sensitive data" : param.DefaultValue;
                        shape.Fittings.Add(
                            new FittingModel(param.ParamName, parameterValue));
                    }
                }

                // This runs even when no parameters were added.
                AddDynamicMemberProviderFittingsToShape(shape);

                break;
            case OperationType.Automation:
                var automation = operationModel.MemberPrototypes.FirstOrDefault();

                // Fittings follow the reflected parameters of the matching member. A prototype
                // supplies only the default value, matched by parameter name.
                if (automation?.MatchingMember is MethodInfo automationMethodInfo &&
                    automationMethodInfo.GetParameters() is ParameterInfo[] automationParameterInfos)
                {
                    foreach (var param in automationParameterInfos)
                    {
                        if (param.IsDefined(typeof(ExtensionAttribute), false) && param.Position == 0)
                        {
                            // Do not add the extension receiver
                            continue;
                        }

                        // The fitting shows the alias of a DynamicParameterInfo, but the prototype
                        // lookup still uses the parameter's Name.
                        var alias = param is DynamicParameterInfo dMethod ? dMethod.AliasName : param.Name;
                        var paramPrototype = automation.Signature.ParameterPrototype
                                                       .Cast<ParameterPrototype>()
                                                       .FirstOrDefault(item => item.ParamName == param.Name);

                        // If the operation model is marked as sensitive, we display a replacement message instead of the actual value
                        var parameterValue = !operationModel.IsSensitive && (param as DynamicParameterInfo)?.ParameterType != typeof(SensitiveData) ?
                                                 paramPrototype?.DefaultValue :
                                                 "🔒 Sensitive data";
                        // The value is masked when the model is sensitive, or when a
                        // DynamicParameterInfo has type SensitiveData. A parameter with no
                        // matching prototype gets a null value.
                        shape.Fittings.Add(
                            new FittingModel(alias, parameterValue));
                    }
                }

                AddDynamicMemberProviderFittingsToShape(shape);

                break;
            // Only input parameters of a DynamicMethodInfo become fittings, with names and no
            // values. Any other member kind adds nothing.
            case OperationType.EntryPoint:
                // Add the parameters of the entry point.
                var entryPoint = operationModel.MemberPrototypes.FirstOrDefault();

                (entryPoint?.MatchingMember as DynamicMethodInfo)
                    ?.GetParameters()
                    .Where(p => p.IsIn)
                    .ForEach(p => shape.Fittings.Add(new FittingModel(p is DynamicParameterInfo dParam ? dParam.AliasName : p.Name)));
                break;
            case OperationType.ExitPoint:
            case OperationType.Label:
                // Each non-void dynamic property becomes a name-only fitting. The alias is used
                // unless it is blank, in which case the property Name is used.
                foreach (MemberPrototype member in operationModel.MemberPrototypes)
                {
                    if (member.MatchingMember is not DynamicPropertyInfo dynamicProperty ||
                        dynamicProperty.PropertyType == typeof(void))
                    {
                        continue;
                    }

                    var alias = string.IsNullOrWhiteSpace(dynamicProperty.AliasName) ? dynamicProperty.Name : dynamicProperty.AliasName;

                    shape.Fittings.Add(
                        new FittingModel(alias));
                }

                break;
            case OperationType.Jump:
                var jumpTo = operationModel.MemberPrototypes.FirstOrDefault();
                // The fitting rows come from the starting operation whose ConnectableId equals
                // this jump's InstanceId. Their values come from the jump's own first prototype,
                // matched by name.
                var startingOperation = operationModel.AutomationOverviewModel.StartingOperations
                    .FirstOrDefault(o => o.ConnectableId == operationModel.InstanceId);
                // If either side is missing, the block gets no fittings.
                if (startingOperation is null || jumpTo is null)
                {
                    break;
                }

                foreach (MemberPrototype member in startingOperation.MemberPrototypes)
                {
                    if (member.MatchingMember is not DynamicPropertyInfo param ||
                        param.PropertyType == typeof(void))
                    {
                        continue;
                    }

                    var alias = string.IsNullOrWhiteSpace(param.AliasName) ? param.Name : param.AliasName;
                    var paramPrototype = (jumpTo.Signature.ParameterPrototype). Cast<ParameterPrototype>()
                                                                               .FirstOrDefault(item => item.ParamName == param.Name);

                    // If the operation model is marked as sensitive, we display a replacement message instead of the actual value
                    string? paramValue = !operationModel.IsSensitive ? paramPrototype?.DefaultValue : "🔒 Sensitive data";

                    // The sensitive flag masks every value. A property with no matching prototype
                    // parameter gets null.
                    shape.Fittings.Add(
                        new FittingModel(alias, paramValue));
                }

                break;
            case OperationType.Switch:
                // There is one fitting per member name plus a trailing "Default". For example,
                // three values give four fittings, and an empty list gives only "Default".
                foreach (MemberPrototype value in operationModel.MemberPrototypes)
                {
                    shape.Fittings.Add(new FittingModel(value.MemberName));
                }
                shape.Fittings.Add(new FittingModel("Default"));
                break;

            case OperationType.Property:
                // Decryption only runs when the model is not sensitive and has non-blank default
                // values.
                if (operationModel.IsSensitive || string.IsNullOrWhiteSpace(operationModel.DefaultValues))
                {
                    // If the operation model is marked as sensitive or we do not have any values, we display a message instead of the actual values
                    string? sensitiveValueMessage = operationModel.IsSensitive ? "🔒 Sensitive data" : null;
                    foreach (MemberPrototype value in operationModel.MemberPrototypes)
                    {
                        shape.Fittings.Add(new FittingModel(value.MemberName, sensitiveValueMessage));
                    }

                    break;
                }

                var defaultValuesDictionary =
                    mPropertyValueDecryptorService.DecryptPropertyValue(operationModel.DefaultValues);

                foreach (MemberPrototype value in operationModel.MemberPrototypes)
                {
                    // A member name absent from the decrypted values gets the lookup's default.
                    // For example, values {A:1} with members A and B give A=1 and a B row without
                    // a value.
                    defaultValuesDictionary.TryGetValue(value.MemberName, out var fromDict);
                    shape.Fittings.Add(new FittingModel(value.MemberName, fromDict));
                }

                break;
        }

        return shape;
    }

    public OverviewLink CreateLink(OverviewBlock source, OverviewBlock target, LinkOverviewModel linkOverviewModel)
    {
        if (source == null)
        {
            throw new ArgumentNullException(nameof(source));
        }

        if (target == null)
        {
            throw new ArgumentNullException(nameof(target));
        }

        // The link is created before the null check, so a null model still yields a link with
        // default routing.
        var result = new OverviewLink(source, target, linkOverviewModel);

        if (linkOverviewModel == null)
        {
            return result;
        }

        // Only the completed event of a ParallelProcess leaves from the bottom port without extra
        // route points. All other links keep their defaults.
        if (linkOverviewModel.FromOperation?.InstanceType == typeof(ParallelProcess) &&
            linkOverviewModel.Description == ParallelProcess.COMPLETED_EVENT_NAME)
        {
            result.SourceConnectorPosition = "BottomPort";
            result.AllowExtraRoutePoints = false;
        }

        return result;
    }

    private void AddDynamicMemberProviderFittingsToShape(OverviewBlock shape)
    {
        // The method returns without change when the connectable id is empty, is not in the
        // dictionary, or does not belong to an IDynamicMemberProvider.
        if (ComponentIdentity.IsNullOrEmpty(shape.OperationModel.ConnectableId) ||
            !mComponentDictionary.TryGet(shape.OperationModel.ConnectableId, out var instance) ||
            instance is not IDynamicMemberProvider dmp)
        {
            return;
        }

        foreach (var dynamicMember in dmp.DynamicMembers)
        {
            var dynamicProperty = dynamicMember as DynamicPropertyInfo;
            if (dynamicProperty == null)
            {
                continue;
            }

            if (dynamicProperty.PropertyType == typeof(void))
            {
                continue;
            }

            // Only a non-void dynamic property whose alias is exactly "Result" qualifies, compared
            // ordinally and case-sensitively.
            if (dynamicProperty.AliasName != "Result")
            {
                continue;
            }

            // This check prevents a second "Result" row, whether it already came from a parameter
            // or from an earlier member.
            if (shape.Fittings.Any(f => f.ParameterName == dynamicProperty.AliasName))
            {
                continue;
            }

            shape.Fittings.Add(new FittingModel(dynamicProperty.AliasName));
        }
    }
    #endregion
}
