/*
 * Builds a Windows Forms design surface over a service container for a design component id. It
 * registers designer services in the host and the container: loader, menu commands, options,
 * command invokers, serialization, undo and an optional helper. It then loads the surface and
 * returns the root component. Order matters in Load: the loader is initialized and registered
 * before BeginLoad, and the invoker, serialization and undo services are added after it. Unload
 * later finds the undo service, both serialization services and the surface through the
 * component's site and disposes them.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Plugin.DesignerServices
{
	
	[ExcludeFromCodeCoverage]
	[Service(typeof(IDesignerStackLoader), ServiceType.Normal, SupportedContainers.All)]
	public class DesignerStackLoader : IDesignerStackLoader
	{
		private readonly IMessageService mMessageService;

		public DesignerStackLoader(IMessageService messageService)
		{
			this.mMessageService = messageService;
		}

		/// <summary>
		/// Throws ArgumentNullException for a null container or a null or empty id. Returns null
		/// when the loaded root component is not an IDesignComponent.
		/// </summary>
		public IDesignComponent Load(IServiceContainer serviceContainer, string id)
		{
			if (serviceContainer == null)
			{
				throw new ArgumentNullException("serviceContainer");
			}
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException("id");
			}
			using (DesignSurfaceManager manager = new DesignSurfaceManager(serviceContainer as IServiceProvider))
			{
				DesignSurface surface = manager.CreateDesignSurface(serviceContainer as IServiceProvider);
				// The same loader object is initialized with the id and container, registered as
				// the host's IDesignerLoader, and then handed to BeginLoad.
				DesignerHostLoader loader = serviceContainer.GetService<DesignerHostLoader>(true);
				loader.Initialize(id, serviceContainer);
				IDesignerHost host = surface.GetService(typeof(IDesignerHost)) as IDesignerHost;
				host.AddService(typeof(IDesignerLoader), loader);
				serviceContainer.AddService<IMenuCommandService>(new DesignerMenuCommandService(host), false);
				// Grid off, smart tags and snap lines on. The same instance goes under both option
				// service types, so either lookup sees these settings.
				// Elsewhere (Mono) the Windows Forms designer has no compatibility options (NotImplementedException): its
				// defaults serve.
				var optionsService = new System.Windows.Forms.Design.WindowsFormsDesignerOptionService();
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					optionsService.CompatibilityOptions.ShowGrid = false;
					optionsService.CompatibilityOptions.UseSmartTags = true;
					optionsService.CompatibilityOptions.UseSnapLines = true;
				}
				host.AddService(typeof(DesignerOptionService), optionsService);
				host.AddService(typeof(IDesignerOptionService), optionsService);
				// BeginLoad runs the loader, so services registered below this line are not yet in
				// the host while loading runs.
				surface.BeginLoad(loader);
				// One invoker serves both ICommandInvoker and IDeleteCommandInvoker, in the host
				// and in the container, so a lookup from either side reaches the same object.
				DesignerHostCommandInvoker invoker = new DesignerHostCommandInvoker(host);
				host.AddService<ICommandInvoker>(invoker, false);
				host.AddService<IDeleteCommandInvoker>(invoker, false);
				serviceContainer.AddService<ICommandInvoker>(invoker, false);
				serviceContainer.AddService<IDeleteCommandInvoker>(invoker, false);
				host.AddService<System.ComponentModel.Design.Serialization.ComponentSerializationService>(new DesignerComponentSerializationService(host), false);
				host.AddService<System.ComponentModel.Design.Serialization.IDesignerSerializationService>(new DesignerSerializationService(host), false);
				// The wrapper's UndoEngine goes under the framework UndoEngine type, and the
				// wrapper itself goes under IUndoEngineService; Unload disposes that wrapper.
				UndoEngineService service = new UndoEngineService(host);
				host.AddService(typeof(UndoEngine), service.UndoEngine);
				host.AddService<IUndoEngineService>(service, false);
				// the undo monitor stands in the host (it adds itself there), before a change asks the container, which would build one
				// of its own that finds no host
				new UndoMonitor(host);
				// Runs after loading, when RootComponent is set, because the helper attribute is
				// read from the root component's type.
				SetupDesignerHelper(host);
				// the loaded component made, its own components found in the studio's dictionary: the document's blocks
				// and links, then undo on
				if (host.RootComponent is IDesignComponent designComponent)
				{
					serviceContainer.GetService<IComponentDictionaryService>(true).AddDesignComponent(designComponent, true);
					serviceContainer.GetService<IDesignComponentLoader>(true).Initialize(designComponent);
				}
				return host?.RootComponent as IDesignComponent;
			}
		}

		/// <summary>
		/// Does nothing when the component or its Site is null. An InvalidOperationException during
		/// disposal is swallowed silently; any other exception is reported through the message
		/// service under the designer category.
		/// </summary>
		public void Unload(IDesignComponent designComponent)
		{
			if (designComponent?.Site == null)
			{
				return;
			}
			try
			{
				(designComponent.Site.GetService<IUndoEngineService>(false) as IDisposable)?.Dispose();
				(designComponent.Site.GetService<System.ComponentModel.Design.Serialization.IDesignerSerializationService>(false) as IDisposable)?.Dispose();
				(designComponent.Site.GetService<System.ComponentModel.Design.Serialization.ComponentSerializationService>(false) as IDisposable)?.Dispose();
				DesignSurface ds = designComponent.Site.GetService<DesignSurface>(false);
				ds?.Dispose();
			}
			catch (InvalidOperationException)
			{
			}
			catch (Exception ex)
			{
				mMessageService.ShowError(StudioLoggerConsts.DESIGNER, ex);
			}
		}

		/// <summary>
		/// Does nothing when the root type has no DesignerHelperAttribute. GetType is called with
		/// throwOnError set, so an unresolvable type name throws. A type that does not implement
		/// IDesignerHelper throws ApplicationException. Otherwise Activator.CreateInstance builds
		/// the helper, which needs a public parameterless constructor; the helper is then
		/// initialized with the host and registered there.
		/// </summary>
		private void SetupDesignerHelper(IDesignerHost host)
		{
			DesignerHelperAttribute attr = host.RootComponent.GetType().GetCustomAttribute<DesignerHelperAttribute>();
			if (attr == null)
			{
				return;
			}
			ITypeResolutionService trs = host.GetService<ITypeResolutionService>(true);
			var helperType = trs.GetType(attr.TypeName, true);
			if (!typeof(IDesignerHelper).IsAssignableFrom(helperType))
			{
				throw new ApplicationException($"Type {attr.TypeName} does not implement {nameof(IDesignerHelper)}.");
			}
			var helper = Activator.CreateInstance(helperType) as IDesignerHelper;
			helper.Initialize(host);
			host.AddService<IDesignerHelper>(helper, false);
		}
	}
}
