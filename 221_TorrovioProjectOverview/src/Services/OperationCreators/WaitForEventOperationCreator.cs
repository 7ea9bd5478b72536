/*
 * Accepts blocks whose connectable type is exactly WaitForEvent and reports them as event
 * operations. It also stamps a fixed instance name on the operation model instead of using
 * anything from the block.
 */
namespace Torrovio.ProjectOverview.Services.OperationCreators
{
	using global::RaltaRix.Automation;
	using Torrovio.Core.ComponentServices;
	using Torrovio.RaltaRix;
	using Torrovio.ProjectAnalysis.Models;
	using Torrovio.ProjectOverview.Models;

	[Service(typeof(IWaitForEventOperationCreator), ServiceType.SharedInstance, SupportedContainers.Studio)]
	public class WaitForEventOperationCreator : BaseOperationCreator, IWaitForEventOperationCreator
	{
		public WaitForEventOperationCreator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary)
			: base(componentInfoService, componentDictionary)
		{
		}

		public override bool CanHandleBlock(ConnectionBlockModel block)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));

			// Only the exact WaitForEvent type matches, and subclasses are rejected.
			return (block.ConnectableType == typeof(WaitForEvent));
		}

		public override OperationType GetOperationType(ConnectionBlockModel block)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));
			return OperationType.Event;
		}

		public override OperationModel CompleteOperationModel(ConnectionBlockModel block, OperationModel operationModel)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));
			if (operationModel is null) throw new System.ArgumentNullException(nameof(operationModel));

			// The fixed text replaces any InstanceName already on the model, so every WaitForEvent
			// block gets the same instance name whatever its own display name is.
			operationModel.InstanceName = "WaitForEvent";
			return operationModel;
		}
	}
}
