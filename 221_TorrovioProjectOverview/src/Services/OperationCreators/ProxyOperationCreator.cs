/*
 * Recognises blocks whose connectable type is exactly ConnectableTypeProxy, labels them as proxy
 * operations, and hands back the operation model it receives without changing it.
 */
namespace Torrovio.ProjectOverview.Services.OperationCreators
{
	using global::RaltaRix.Automation;
	using Torrovio.Core.ComponentServices;
	using Torrovio.RaltaRix;
	using Torrovio.ProjectAnalysis.Models;
	using Torrovio.ProjectOverview.Models;

	[Service(typeof(IProxyOperationCreator), ServiceType.SharedInstance, SupportedContainers.Studio)]
	public class ProxyOperationCreator : BaseOperationCreator, IProxyOperationCreator
	{
		public ProxyOperationCreator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary)
			: base(componentInfoService, componentDictionary)
		{
		}

		public override bool CanHandleBlock(ConnectionBlockModel block)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));

			// The comparison is exact, so a type derived from ConnectableTypeProxy is not claimed
			// by this creator.
			return (block.ConnectableType == typeof(ConnectableTypeProxy));
		}

		public override OperationType GetOperationType(ConnectionBlockModel block)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));
			return OperationType.Proxy;
		}

		public override OperationModel CompleteOperationModel(ConnectionBlockModel block, OperationModel operationModel)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));
			// Both arguments are checked even though only the model is returned, so a null block
			// still throws.
			if (operationModel is null) throw new System.ArgumentNullException(nameof(operationModel));
			return operationModel;
		}

	}
}
