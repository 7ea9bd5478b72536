/*
 * Claims only blocks whose connectable type is exactly EntryPoint and marks their operation as
 * EntryPoint. After the base creator fills the model, CompleteOperationModel looks up the live
 * component by the block's instance id. If the component is found, the instance name resolved by
 * the base with GetName is replaced by the component's alias from GetAlias. If the lookup fails,
 * the base name or type name is kept.
 */
using RaltaRix.Automation;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.Services.OperationCreators;

/// <summary>
/// This class is responsible for creating a <see cref="OperationModel"/> of type <see cref="OperationType.EntryPoint"/>
/// from <see cref="ConnectionBlockModel.ConnectableType"/> == typeof(<see cref="EntryPoint"/>).
/// </summary>
[Service(
    typeof(IEntryPointOperationCreator),
    ServiceType.Component,
    SupportedContainers.Studio)]
public class EntryPointOperationCreator : BaseOperationCreator, IEntryPointOperationCreator
{
    #region Fields

    /// <summary>
    /// The base class holds its service references privately, so this class keeps its own
    /// references to the same two services it passes to the base constructor.
    /// </summary>
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IComponentDictionaryService mComponentDictionary;

    #endregion

    #region Constructor
    /// <summary>
    /// The constructor.
    /// </summary>
    public EntryPointOperationCreator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary) : base(componentInfoService, componentDictionary)
    {
        mComponentInfoService = componentInfoService;
        mComponentDictionary = componentDictionary;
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

        // The test is exact type equality, so subclasses of EntryPoint are not claimed.
        return block.ConnectableType == typeof(EntryPoint);
    }

    /// <see cref="IOperationCreator.GetOperationType"/>
    public override OperationType GetOperationType(ConnectionBlockModel block)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }

        return OperationType.EntryPoint;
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

        // InstanceUniqueId is passed to the lookup without an emptiness check. When nothing is
        // found, InstanceName keeps the value from the base GetInstanceName.
        if (mComponentDictionary.TryGet(block.InstanceUniqueId, out var instance))
        {
            // The alias overwrites the base name. For example, a found component whose GetName
            // gives one name and GetAlias another ends up shown under its alias.
            operationModel.InstanceName = mComponentInfoService.GetAlias(instance);
        }

        return operationModel;
    }
    #endregion
}
