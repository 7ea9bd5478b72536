/*
 * Claims loop-like connection blocks, meaning those whose connectable type derives from
 * ConnectableLoop or is exactly ParallelProcess. It reports them as loop operations and returns
 * the operation model unchanged after checking its arguments.
 */
namespace Torrovio.ProjectOverview.Services.OperationCreators
{
	using global::RaltaRix.Controls;
	using Torrovio.Core.ComponentServices;
	using Torrovio.RaltaRix;
	using Torrovio.ProjectAnalysis.Models;
	using Torrovio.ProjectOverview.Models;

	[Service(typeof(ILoopOperationCreator), ServiceType.SharedInstance, SupportedContainers.Studio)]
	public class LoopOperationCreator : BaseOperationCreator, ILoopOperationCreator
	{
		public LoopOperationCreator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary)
			: base(componentInfoService, componentDictionary)
		{
		}

		public override bool CanHandleBlock(ConnectionBlockModel block)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));

			// IsAssignableFrom accepts ConnectableLoop itself and any subclass, while
			// ParallelProcess is matched only by exact type. For example, a block typed as a
			// ConnectableLoop subclass passes the first test, but a ParallelProcess subclass fails
			// both tests.
			return typeof(ConnectableLoop).IsAssignableFrom(block.ConnectableType)
				|| block.ConnectableType == typeof(global::RaltaRix.Controls.Threading.ParallelProcess);
		}

		public override OperationType GetOperationType(ConnectionBlockModel block)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));

			return OperationType.Loop;
		}
		public override OperationModel CompleteOperationModel(ConnectionBlockModel block, OperationModel operationModel)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));
			if (operationModel is null) throw new System.ArgumentNullException(nameof(operationModel));
			// Nothing is added here, and the model passes through as given.
			return operationModel;
		}
	}
}
