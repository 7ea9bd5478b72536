/*
 * Handles both halves of a try/catch structure. Blocks typed exactly TryHost or CatchHost are
 * accepted and reported under the single TryCatch operation type, so the operation type does not
 * tell the two hosts apart.
 */
namespace Torrovio.ProjectOverview.Services.OperationCreators
{
	using global::RaltaRix.Automation;
	using Torrovio.Core.ComponentServices;
	using Torrovio.RaltaRix;
	using Torrovio.ProjectAnalysis.Models;
	using Torrovio.ProjectOverview.Models;

	[Service(typeof(ITryCatchOperationCreator), ServiceType.SharedInstance, SupportedContainers.Studio)]
	public class TryCatchOperationCreator : BaseOperationCreator, ITryCatchOperationCreator
	{
		public TryCatchOperationCreator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary)
			: base(componentInfoService, componentDictionary)
		{
		}

		public override bool CanHandleBlock(ConnectionBlockModel block)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));

			// Each host type is compared by exact equality, so a block of either type yields true
			// and any other type yields false.
			return (block.ConnectableType == typeof(TryHost) || block.ConnectableType == typeof(CatchHost));
		}

		public override OperationType GetOperationType(ConnectionBlockModel block)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));
			return OperationType.TryCatch;
		}

		public override OperationModel CompleteOperationModel(ConnectionBlockModel block, OperationModel operationModel)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));
			if (operationModel is null) throw new System.ArgumentNullException(nameof(operationModel));

			// The model is returned as passed in, with no fields set from the block.
			return operationModel;
		}

	}
}
