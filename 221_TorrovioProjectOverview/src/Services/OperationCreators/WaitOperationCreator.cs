/*
 * Groups WaitAll and WaitAny blocks under the single wait operation type. A block is claimed when
 * its connectable type equals either one, and the operation model is returned unchanged.
 */
namespace Torrovio.ProjectOverview.Services.OperationCreators
{
	using global::RaltaRix.Controls.Threading;
	using Torrovio.Core.ComponentServices;
	using Torrovio.RaltaRix;
	using Torrovio.ProjectAnalysis.Models;
	using Torrovio.ProjectOverview.Models;

	[Service(typeof(IWaitOperationCreator), ServiceType.SharedInstance, SupportedContainers.Studio)]
	public class WaitOperationCreator : BaseOperationCreator, IWaitOperationCreator
	{
		public WaitOperationCreator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary)
			: base(componentInfoService, componentDictionary)
		{
		}

		public override bool CanHandleBlock(ConnectionBlockModel block)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));

			// Two exact type tests are joined by OR: a WaitAll block passes the first and a
			// WaitAny block passes the second, while a subclass of either fails both.
			return ((block.ConnectableType == typeof(WaitAll)) || (block.ConnectableType == typeof(WaitAny)));
		}

		public override OperationType GetOperationType(ConnectionBlockModel block)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));
			return OperationType.Wait;
		}
		public override OperationModel CompleteOperationModel(ConnectionBlockModel block, OperationModel operationModel)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));
			if (operationModel is null) throw new System.ArgumentNullException(nameof(operationModel));

			// No block details are copied into the model.
			return operationModel;
		}
	}
}
