using System;
using System.Collections;
using System.ComponentModel.Design.Serialization;
using RaltaRix.Design;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.Plugin.DesignerServices
{
	/// <summary>
	/// The loader the design surface of one document runs (DesignerStackLoader). Initialize gives it the id and the
	/// document's container; BeginLoad fills the host: a file not yet on disk through the loader service the
	/// IDesignerHostLoaderFactory picks (it ends the load itself), a file on disk through the IDesignerSerializerFactory.
	/// </summary>
	[Service(typeof(DesignerHostLoader), ServiceType.Transient, SupportedContainers.All)]
	public class DesignerHostLoader : DesignerLoader
	{
		private string mId;
		private IServiceProvider mServiceProvider;
		private bool mLoading;

		public void Initialize(string id, IServiceProvider serviceProvider)
		{
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			mId = id;
			mServiceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
		}

		public override bool Loading => mLoading;

		public override void BeginLoad(IDesignerLoaderHost host)
		{
			if (host == null)
			{
				throw new ArgumentNullException(nameof(host));
			}

			if (mServiceProvider == null)
			{
				throw new InvalidOperationException($"{nameof(DesignerHostLoader)} is not initialized.");
			}

			mLoading = true;
			try
			{
				IDesignerHostLoaderService loaderService = mServiceProvider.GetService<IDesignerHostLoaderFactory>().CreateDesignerHostLoaderService(mServiceProvider);
				if (loaderService != null)
				{
					if (!loaderService.Load(host, mId))
					{
						host.EndLoad(mId, false, new ArrayList { $"Failed to load design component Id: {mId}." });
					}

					return;
				}

				IDesignComponent component = mServiceProvider.GetService<IDesignerSerializerFactory>().Deserialize(host, mId);
				host.EndLoad(component?.Site?.Name ?? mId, component != null, component != null ? null : new ArrayList { $"Failed to load design component Id: {mId}." });
			}
			finally
			{
				mLoading = false;
			}
		}

		public override void Dispose()
		{
			mServiceProvider = null;
		}
	}
}
