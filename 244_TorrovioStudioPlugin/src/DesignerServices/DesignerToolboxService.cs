/*
 * Serves as the designer's IToolboxService. AddCreator records creator callbacks by format, and
 * toolbox items are converted to and from drag-and-drop data through the serializer service.
 * Deserializing reads one of two named data formats as SerializableToolboxItem XML. Serializing
 * returns the ToolboxData of a DesignerToolboxItemContainer. The other members keep no state: they
 * do nothing, or they return fixed values (null, false or true).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Forms;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Studio.Plugin.DesignerServices
{
	[ExcludeFromCodeCoverage]
	[Service(typeof(IToolboxService), ServiceType.Transient, SupportedContainers.All)]
	public class DesignerToolboxService : IToolboxService
	{
		private readonly IDIProvider mDIProvider;
		private readonly ISerializerService mSerializerService;
		/// <summary>
		/// Each AddCreator call appends a new entry, even when that format is already present.
		/// </summary>
		private readonly List<DesignerToolboxItemCreator> mCreators = new List<DesignerToolboxItemCreator>();

		public DesignerToolboxService(IDIProvider diProvider,
										ISerializerService serializerService)
		{
			mDIProvider = diProvider;
			mSerializerService = serializerService;
		}
		
		/// <summary>
		/// A null creator or a null format throws ArgumentNullException. The wrapper comes from the
		/// DI provider and is initialized before it is stored.
		/// </summary>
		public void AddCreator(ToolboxItemCreatorCallback creator, string format)
		{
			if (creator == null)
			{
				throw new ArgumentNullException("creator");
			}
			if (format == null)
			{
				throw new ArgumentNullException("format");
			}

			var instance = mDIProvider.GetInstance<DesignerToolboxItemCreator>();
			instance.Initialize(creator, format);
			mCreators.Add(instance);
		}

		/// <summary>
		/// The host is ignored, so this behaves exactly like the two-argument overload.
		/// </summary>
		public void AddCreator(ToolboxItemCreatorCallback creator, string format, IDesignerHost host)
		{
			AddCreator(creator, format);
		}

		public void AddLinkedToolboxItem(ToolboxItem toolboxItem, IDesignerHost host)
		{
		}

		public void AddLinkedToolboxItem(ToolboxItem toolboxItem, string category, IDesignerHost host)
		{
		}

		public void AddToolboxItem(ToolboxItem toolboxItem)
		{
		}

		public void AddToolboxItem(ToolboxItem toolboxItem, string category)
		{
		}
		
		/// <summary>
		/// Passes a null host; the two-argument overload never reads the host anyway.
		/// </summary>
		public ToolboxItem DeserializeToolboxItem(object serializedObject)
		{
			return DeserializeToolboxItem(serializedObject, null);
		}

		/// <summary>
		/// A non-DataObject argument throws InvalidCastException. TORROVIO_TB_ITEM wins over
		/// CF_TOOLBOXITEMCONTAINER_CONTENTS. With neither present the result is null. Either format
		/// is read as the XML of a SerializableToolboxItem.
		/// </summary>
		public ToolboxItem DeserializeToolboxItem(object serializedObject, IDesignerHost host)
		{
			DataObject d = (DataObject)serializedObject;
			string idata;
			if (d.GetDataPresent("TORROVIO_TB_ITEM"))
			{
				idata = d.GetData("TORROVIO_TB_ITEM") as string;
			}
			else
			{
				if (!d.GetDataPresent("CF_TOOLBOXITEMCONTAINER_CONTENTS"))
					return null;
				idata = d.GetData("CF_TOOLBOXITEMCONTAINER_CONTENTS") as string;
			}
			// When the chosen format's data is not a string, idata is null and is passed to the
			// serializer as it is.
			var simpleToolboxItem = mSerializerService.Deserialize<SerializableToolboxItem>(idata);
			return simpleToolboxItem.GetToolboxItem();
		}

		/// <summary>
		/// Selection keeps no state: both getters return null, and SetSelectedToolboxItem and
		/// SelectedToolboxItemUsed store nothing.
		/// </summary>
		public ToolboxItem GetSelectedToolboxItem()
		{
			return null;
		}

		public ToolboxItem GetSelectedToolboxItem(IDesignerHost host)
		{
			return null;
		}

		/// <summary>
		/// Every GetToolboxItems overload returns null rather than an empty collection, so callers
		/// must handle null.
		/// </summary>
		public ToolboxItemCollection GetToolboxItems()
		{
			return null;
		}

		public ToolboxItemCollection GetToolboxItems(IDesignerHost host)
		{
			return null;
		}

		public ToolboxItemCollection GetToolboxItems(string category)
		{
			return null;
		}

		public ToolboxItemCollection GetToolboxItems(string category, IDesignerHost host)
		{
			return null;
		}

		/// <summary>
		/// Answers true for any object when a host is given. The filter-attribute overload answers
		/// false for any object.
		/// </summary>
		public bool IsSupported(object serializedObject, IDesignerHost host)
		{
			return true;
		}

		public bool IsSupported(object serializedObject, ICollection filterAttributes)
		{
			return false;
		}

		public bool IsToolboxItem(object serializedObject)
		{
			return false;
		}

		public bool IsToolboxItem(object serializedObject, IDesignerHost host)
		{
			return false;
		}

		public void Refresh()
		{
		}

		public void RemoveCreator(string format)
		{
		}

		public void RemoveCreator(string format, IDesignerHost host)
		{
		}

		public void RemoveToolboxItem(ToolboxItem toolboxItem)
		{
		}

		public void RemoveToolboxItem(ToolboxItem toolboxItem, string category)
		{
		}

		public void SelectedToolboxItemUsed()
		{
		}

		/// <summary>
		/// The value returned is the container's ToolboxData, built from the same item after
		/// Initialize.
		/// </summary>
		public object SerializeToolboxItem(ToolboxItem toolboxItem)
		{
			var serializableItem = new SerializableToolboxItem(toolboxItem);
			var d = new DataObject();
			d.SetData("TORROVIO_TB_ITEM", serializableItem);
			var container = mDIProvider.GetInstance<DesignerToolboxItemContainer>();
			container.Initialize(toolboxItem);
			return container.ToolboxData;
		}

		public bool SetCursor()
		{
			return false;
		}

		public void SetSelectedToolboxItem(ToolboxItem toolboxItem)
		{
		}

		public CategoryNameCollection CategoryNames { get; }

		public string SelectedCategory { get; set; }
	}
}
