/*
 * Registered through the Service attribute as a shared instance for the Studio container, this
 * creator claims connection blocks whose connectable type is exactly LabelHost. It classifies them
 * as label operations and fills the operation model with the block's display name as the instance
 * name and an empty description.
 */
namespace Torrovio.ProjectOverview.Services.OperationCreators
{
	using global::RaltaRix.Automation;
	using Torrovio.Core.ComponentServices;
	using Torrovio.RaltaRix;
	using Torrovio.ProjectAnalysis.Models;
	using Torrovio.ProjectOverview.Models;

	[Service(typeof(ILabelHostOperationCreator), ServiceType.SharedInstance, SupportedContainers.Studio)]
	public class LabelHostOperationCreator : BaseOperationCreator, ILabelHostOperationCreator
	{
		public LabelHostOperationCreator(IComponentInfoService componentInfoService, IComponentDictionaryService componentDictionary)
			: base(componentInfoService, componentDictionary)
		{
		}

		public override bool CanHandleBlock(ConnectionBlockModel block)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));

			// This is an exact type comparison, so subclasses of LabelHost are not matched.
			return block.ConnectableType == typeof(LabelHost);
		}

		public override OperationType GetOperationType(ConnectionBlockModel block)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));
			return OperationType.Label;
		}

		public override OperationModel CompleteOperationModel(ConnectionBlockModel block, OperationModel operationModel)
		{
			if (block is null) throw new System.ArgumentNullException(nameof(block));
			if (operationModel is null) throw new System.ArgumentNullException(nameof(operationModel));

			// A null display name becomes an empty string, so this step never leaves InstanceName
			// null.
			operationModel.InstanceName = block.DisplayName ?? "";
			operationModel.Description = string.Empty;

			return operationModel;
		}

	}
}
