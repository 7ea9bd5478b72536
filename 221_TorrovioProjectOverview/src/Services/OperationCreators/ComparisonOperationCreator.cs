/*
 * Recognises blocks whose connectable type is one of six comparison operator types and labels
 * their operation as Comparison. CompleteOperationModel only checks its arguments and adds
 * nothing. The resulting model therefore holds exactly what the base CreateOperationModel filled
 * in, including the base instance name lookup.
 */
using RaltaRix.Controls.ComparisonOperators;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.Services.OperationCreators;

/// <summary>
/// This class is responsible for creating a <see cref="OperationModel"/> of type <see cref="OperationType.Comparison"/>
/// from blocks whose <see cref="ConnectionBlockModel.ConnectableType"/> is a comparison operator.
/// </summary>
[Service(
    typeof(IComparisonOperationCreator),
    ServiceType.Component,
    SupportedContainers.Studio)]
public class ComparisonOperationCreator : BaseOperationCreator, IComparisonOperationCreator
{
    #region Fields
    /// <summary>
    /// Membership is tested with Contains, which compares Type objects for equality. A type derived
    /// from one of these operators is a different Type, so it is not claimed.
    /// </summary>
    private readonly Type[] mSupportedTypes =
        [
            typeof(Equals),
            typeof(DoesNotEqual),
            typeof(GreaterThan),
            typeof(GreaterThanOrEqualTo),
            typeof(LessThan),
            typeof(LessThanOrEqualTo),
        ];
    #endregion

    #region Constructor
    /// <summary>
    /// The constructor.
    /// </summary>
    public ComparisonOperationCreator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary) : base(componentInfoService, componentDictionary)
    { }
    #endregion

    #region IOperationCreator Implementation
    /// <see cref="IOperationCreator.CanHandleBlock"/>
    public override bool CanHandleBlock(ConnectionBlockModel block)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }

        // A block with a null ConnectableType returns false, because the array holds no null
        // entry.
        return mSupportedTypes.Contains(block.ConnectableType);
    }

    /// <see cref="IOperationCreator.GetOperationType"/>
    public override OperationType GetOperationType(ConnectionBlockModel block)
    {
        if (block == null)
        {
            throw new ArgumentNullException(nameof(block));
        }

        // The value does not depend on the block's content; the null check is the only work done.
        return OperationType.Comparison;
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

        // The same instance is returned unchanged, so every field set by the base creator stands.
        return operationModel;
    }
    #endregion
}
