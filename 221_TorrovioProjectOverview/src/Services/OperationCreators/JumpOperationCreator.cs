/*
 * Claims only blocks whose connectable type is exactly JumpHost and marks their operation as Jump.
 * CompleteOperationModel always sets the instance name to a fixed "Jump to" text. It then looks up
 * the live component by the block's instance id and takes the Description from it. The Description
 * comes from a LabelHost's display name, or otherwise from an IComponentAlias alias name.
 */
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.Services.OperationCreators;

/// <summary>
/// This class is responsible for creating a <see cref="OperationModel"/> of type <see cref="OperationType.Jump"/>
/// from <see cref="ConnectionBlockModel.ConnectableType"/> == typeof(<see cref="JumpHost"/>).
/// </summary>
[Service(
    typeof(IJumpOperationCreator),
    ServiceType.Component,
    SupportedContainers.Studio)]
public class JumpOperationCreator : BaseOperationCreator, IJumpOperationCreator
{
    #region Fields
    /// <summary>
    /// The base class keeps its dictionary reference private, so this class holds its own reference
    /// to the same service.
    /// </summary>
    private readonly IComponentDictionaryService mComponentDictionary;

    /// <summary>
    /// This text replaces, for every jump block, whatever instance name the base creator resolved.
    /// </summary>
    private const string JUMP_TO = "Jump to";
    #endregion

    #region Constructor
    /// <summary>
    /// The constructor.
    /// </summary>
    public JumpOperationCreator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary) : base(componentInfoService, componentDictionary)
    {
        this.mComponentDictionary = componentDictionary;
    }
    #endregion

    #region IOperationCreator Implementation
    /// <see cref="IOperationCreator.CanHandleBlock"/>
    public override bool CanHandleBlock(ConnectionBlockModel block)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }

        return block.ConnectableType == typeof(JumpHost);
    }

    /// <see cref="IOperationCreator.GetOperationType"/>
    public override OperationType GetOperationType(ConnectionBlockModel block)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }

        return OperationType.Jump;
    }

    /// <see cref="IOperationCreator.CompleteOperationModel"/>
    public override OperationModel CompleteOperationModel(ConnectionBlockModel block, OperationModel operationModel)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }

        if (operationModel == null)
        {
            throw new ArgumentNullException(nameof(operationModel));
        }

        // The name is set before the lookup, so it applies even when the component is not found.
        operationModel.InstanceName = JUMP_TO;
        // When the instance id is not found, Description keeps the block's DisplayName set by the
        // base creator.
        if (mComponentDictionary.TryGet(block.InstanceUniqueId, out var instance))
        {
            // A found component that is neither a LabelHost nor an IComponentAlias sets
            // Description to null, overwriting the base DisplayName.
            operationModel.Description = instance is LabelHost jump ?
                jump.DisplayName :
                (instance as IComponentAlias)?.AliasName;
        }

        return operationModel;
    }
    #endregion
}
