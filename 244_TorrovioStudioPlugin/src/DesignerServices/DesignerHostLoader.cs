using System;
using System.Collections;
using System.ComponentModel.Design.Serialization;
using System.IO;
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.Plugin.DesignerServices
{
	/// <summary>
	/// The loader the design surface of one document runs (DesignerStackLoader). Initialize gives it the id and the
	/// document's container; BeginLoad fills the host: a file not yet on disk through the loader service the
	/// IDesignerHostLoaderFactory picks (it ends the load itself), a file on disk through the IDesignerSerializerFactory.
	/// It is the host's RaltaRix IDesignerLoader too: a component that does not resolve while it loads marks it dirty.
	/// </summary>
	[Service(typeof(DesignerHostLoader), ServiceType.Transient, SupportedContainers.All)]
	public class DesignerHostLoader : DesignerLoader, IDesignerLoader
	{
		private string mId;
		private IServiceProvider mServiceProvider;
		private bool mLoading;
		private readonly ArrayList mErrors = new ArrayList();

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
						mErrors.Add($"Failed to load design component Id: {mId}.");
						host.EndLoad(mId, false, mErrors);
					}

					return;
				}

				IDesignComponent component = mServiceProvider.GetService<IDesignerSerializerFactory>().Deserialize(host, mId);
				if (component == null)
				{
					mErrors.Add($"Failed to load design component Id: {mId}.");
				}
				host.EndLoad(component?.Site?.Name ?? mId, component != null, component != null ? null : mErrors);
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

		public bool IsDirty { get; private set; }

		// the dirty flag is set and cleared at once: nothing waits for the loader
		public bool IsDirtyPending => false;

		public ComponentIdentity Id => new ComponentIdentity(mId);

		// the component is read from the workspace's content (IDesignerSerializerFactory), not from a stream
		public Stream Stream => null;

		public ICollection Errors => mErrors;

		public void ForceDirtyFlag(bool dirty)
		{
			IsDirty = dirty;
		}

		public void ClearLoadErrors()
		{
			mErrors.Clear();
		}

		// as the designer service saves an open file: its content serializer writes the file the designer opened
		public bool Save()
		{
			mServiceProvider.GetService<IContentSerializer>().SerializeContent(mServiceProvider.GetService<IDesignerPathService>().Path);
			IsDirty = false;
			return true;
		}

		// BeginLoad ends the load itself: no dependency defers its end, and a reload is not taken
		public void AddLoadDependency()
		{
		}

		public void DependentLoadComplete(bool successful, ICollection errorCollection)
		{
			if (errorCollection != null)
			{
				mErrors.AddRange(errorCollection);
			}
		}

		public bool Reload()
		{
			return false;
		}
	}
}
