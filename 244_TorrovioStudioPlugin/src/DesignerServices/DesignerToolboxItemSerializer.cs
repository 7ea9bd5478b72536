/*
 * Wraps a ToolboxItem for .NET runtime serialization. GetObjectData stores the item's assembly
 * name, together with the item's XML from the serializer service encoded as UTF-8 bytes. The
 * serialization constructor reads both back, loads the assembly and rebuilds the item from the
 * XML.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Shared.Persistence;

namespace Torrovio.Studio.Plugin.DesignerServices
{
	[ExcludeFromCodeCoverage]
	[Serializable()]
	[Service(typeof(DesignerToolboxItemSerializer), ServiceType.Transient, SupportedContainers.All)]
	public class DesignerToolboxItemSerializer : ISerializable
	{
		private readonly ISerializerService mSerializerService;

		#region Fields...

		private ToolboxItem mToolboxItem;

		private const string ASSEMBLY_NAME_KEY = "AssemblyName";
		private const string STREAM_KEY = "Stream";

		#endregion

		public DesignerToolboxItemSerializer(ISerializerService serializerService)
		{
			mSerializerService = serializerService;
		}
		
		/// <summary>
		/// Called by the formatter during deserialization; it builds its own SerializerService
		/// instead of taking one from the container.
		/// </summary>
		private DesignerToolboxItemSerializer(SerializationInfo info, StreamingContext context)
			: this(new SerializerService())
		{
			var assemblyName = (AssemblyName)info.GetValue(ASSEMBLY_NAME_KEY, typeof(AssemblyName));
			var stream = (byte[])info.GetValue(STREAM_KEY, typeof(byte[]));

			string xml = Encoding.UTF8.GetString(stream, 0, stream.Length);

			// The item's assembly is loaded before the XML is deserialized; the returned Assembly
			// object is not kept.
			Assembly.Load(assemblyName);
			mToolboxItem = mSerializerService.Deserialize<ToolboxItem>(xml);
		}

		internal ToolboxItem ToolboxItem
		{
			get
			{
				return mToolboxItem;
			}
		}

		#region ISerializable Members

		/// <summary>
		/// Initialize or the serialization constructor must have set the item first; otherwise
		/// mToolboxItem.GetType() throws NullReferenceException.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			string xml = mSerializerService.Serialize(mToolboxItem);
			byte[] stream = Encoding.UTF8.GetBytes(xml);

			info.AddValue(ASSEMBLY_NAME_KEY, mToolboxItem.GetType().Assembly.GetName());
			info.AddValue(STREAM_KEY, stream);
		}

		#endregion
		
		public void Initialize(ToolboxItem toolboxItem)
		{
			this.mToolboxItem = toolboxItem;
		}
	}
}
