/*
 * Holds a toolbox item creator callback with its data format, so that Create can run the callback
 * on dropped data. Initialize must come first: until then the callback is null and Create throws
 * NullReferenceException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Plugin.DesignerServices
{
	[ExcludeFromCodeCoverage]
	[Service(typeof(DesignerToolboxItemCreator), ServiceType.Transient, SupportedContainers.All)]
	public class DesignerToolboxItemCreator
	{
		private ToolboxItemCreatorCallback mCallback;
		private string mFormat;

		public void Initialize(ToolboxItemCreatorCallback callback, string format)
		{
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}
			mCallback = callback;
			mFormat = format;
		}

		/// <summary>
		/// The format stored by Initialize is passed to the callback along with the data.
		/// </summary>
		public ToolboxItem Create(System.Windows.Forms.IDataObject data)
		{
			return mCallback(data, mFormat);
		}

		public string Format { get; }
	}
}
