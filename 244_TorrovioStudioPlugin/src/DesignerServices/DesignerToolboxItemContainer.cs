using System.Drawing.Design;
using System.Windows.Forms;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Studio.Plugin.DesignerServices
{
	/// <summary>
	/// Holds one toolbox item as the data a drag or the clipboard carries: the XML of a SerializableToolboxItem
	/// under CF_TOOLBOXITEMCONTAINER_CONTENTS, the format DesignerToolboxService.DeserializeToolboxItem reads back.
	/// </summary>
	[Service(typeof(DesignerToolboxItemContainer), ServiceType.Transient, SupportedContainers.All)]
	public class DesignerToolboxItemContainer
	{
		private const string CONTENTS_FORMAT = "CF_TOOLBOXITEMCONTAINER_CONTENTS";

		private readonly ISerializerService mSerializerService;

		public DesignerToolboxItemContainer(ISerializerService serializerService)
		{
			mSerializerService = serializerService;
		}

		public object ToolboxData { get; private set; }

		public void Initialize(ToolboxItem toolboxItem)
		{
			var data = new DataObject();
			data.SetData(CONTENTS_FORMAT, mSerializerService.Serialize(new SerializableToolboxItem(toolboxItem)));
			ToolboxData = data;
		}
	}
}
