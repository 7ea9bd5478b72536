/*
 * Builds an OperationModel from a ConnectionBlockModel in a fixed sequence. CreateOperationModel
 * checks the block and fills the shared fields. While doing so it calls the derived
 * GetOperationType and the overridable GetInstanceName. It then appends the block's member
 * prototypes and passes the filled model to the derived CompleteOperationModel for type-specific
 * changes. CanHandleBlock returns false by default, so a derived creator only claims blocks if it
 * overrides it. Instance names come from the live component found through the dictionary service,
 * with the block's instance type name as the fallback.
 */
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.Services.OperationCreators;

public abstract class BaseOperationCreator : IOperationCreator, IOperationCreatorHelper
{
    /// <summary>
    /// These fields are private, so derived creators that need the same services keep their own
    /// references.
    /// </summary>
    private readonly IComponentInfoService mComponentInfoService;
    private readonly IComponentDictionaryService mComponentDictionary;

    public abstract OperationType GetOperationType(ConnectionBlockModel block);

    public abstract OperationModel CompleteOperationModel(ConnectionBlockModel block, OperationModel operationModel);

    public BaseOperationCreator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary)
    {
        this.mComponentInfoService = componentInfoService;
        this.mComponentDictionary = componentDictionary;
    }

    #region IOperationCreator Implementation
    /// <see cref="IOperationCreator.CanHandleBlock"/>
    public virtual bool CanHandleBlock(ConnectionBlockModel block)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }

        // No block is claimed here, whatever its content.
        return false;
    }

    /// <see cref="IOperationCreator.CreateOperationModel"/>
    public virtual OperationModel CreateOperationModel(ConnectionBlockModel block)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }
        // IsNullOrEmpty also rejects an empty identity, and that case is reported as an
        // ArgumentNullException too.
        if (ComponentIdentity.IsNullOrEmpty(block.ConnectableId))
        {
            throw new ArgumentNullException(nameof(block.ConnectableId));
        }

        // AutomationId is the ParentId of the connectable identity. MakesDecision is true if any
        // output link is a decision link, and false when there are no output links.
        var result = new OperationModel
        {
            AutomationId = block.ConnectableId.ParentId,
            ConnectableId = block.ConnectableId,
            InstanceId = block.InstanceUniqueId,
            Description = block.DisplayName,
            InstanceName = GetInstanceName(block),
            InstanceType = block.InstanceType,
            OperationType = GetOperationType(block),
            MakesDecision = block.OutputLinks.Any(l => l.IsDecisionLink),
            DefaultValues = block.DefaultValues,
            IsSensitive = block.IsSensitive,
        };

        // The prototypes are appended to the model's collection rather than assigned.
        result.MemberPrototypes.AddRange(block.MemberPrototypes);

        // The model passed here is already populated, so overrides may overwrite base fields such
        // as InstanceName or Description.
        return CompleteOperationModel(block, result);
    }

    /// <see cref="IOperationCreator.GetInstanceName"/>
    public virtual string? GetInstanceName(ConnectionBlockModel block)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }

        // There are three outcomes: an empty instance id gives the type name, an id found in the
        // dictionary gives the component's name, and an id not found gives the type name. Both
        // type-name paths give null when InstanceType is null.
        if (ComponentIdentity.IsNullOrEmpty(block.InstanceUniqueId))
        {
            return block.InstanceType?.Name;
        }

        if (mComponentDictionary.TryGet(block.InstanceUniqueId, out var instance))
        {
            return mComponentInfoService.GetName(instance);
        }

        return block.InstanceType?.Name;
    }
    #endregion
}
