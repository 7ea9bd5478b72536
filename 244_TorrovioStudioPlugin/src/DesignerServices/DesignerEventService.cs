/*
 * Adapts the designer index service to the standard IDesignerEventService contract. Initialize
 * subscribes to the index service's open, closing and active-change events, so nothing is raised
 * before it runs. Each handler maps the index's FileInformation to an IDesignerHost and raises the
 * matching standard event. ActiveDesigner and Designers are computed from the index on every read
 * and never cached.
 */
using RaltaRix;
using RaltaRix.Design;

using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Controls;

using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.Plugin.DesignerServices
{
	/// <summary>
	/// This sole purpose of this service is to provide a hook into HostExtender designers and empower their host environments.
	/// </summary>
	[Service(typeof(IDesignerEventService), ServiceType.Singleton, SupportedContainers.Studio)]
	public class DesignerEventService : IDesignerEventService, IStartupInitialization
	{
		readonly IDesignerIndexService mDesignerIndexService;

		#region Constructor

		public DesignerEventService(IDesignerIndexService designerIndexService)
		{
			this.mDesignerIndexService = designerIndexService;
		}

		#endregion

		#region Implementation

		public void Initialize()
		{
			this.mDesignerIndexService.DesignerOpened += this.DesignerIndexService_DesignerOpened;
			this.mDesignerIndexService.DesignerClosing += this.DesignerIndexService_DesignerClosing;
			this.mDesignerIndexService.ActiveDesignerChanged += this.DesignerIndexService_ActiveDesignerChanged;
		}

		#endregion

		#region IDesignerEventService

		public IDesignerHost ActiveDesigner => GetActiveDesigner();

		public DesignerCollection Designers => GetDesigners();

		public event ActiveDesignerEventHandler ActiveDesignerChanged;

		public event DesignerEventHandler DesignerCreated;

		public event DesignerEventHandler DesignerDisposed;

		public event System.EventHandler SelectionChanged;

		#endregion IDesignerEventService

		#region Private

		/// <summary>
		/// Yields null when the file info is null or its Data is not an IDesignComponent, so
		/// callers must expect a null host.
		/// </summary>
		IDesignerHost GetDesignerHost(FileInformation fileInformation) => (fileInformation?.Data as IDesignComponent)?.Site.GetService<IDesignerHost>(false);

		IDesignerHost GetActiveDesigner() => GetDesignerHost(mDesignerIndexService.GetActiveDesigner());

		DesignerCollection GetDesigners()
		{
			// Open designers whose host cannot be resolved are dropped, so the collection can be
			// shorter than the index's list.
			var designers = mDesignerIndexService.GetOpenDesigners().Select(GetDesignerHost).Where(h => h != null).ToArray();

			return new DesignerCollection(designers);
		}

		#endregion Private

		#region DesignerIndexService Handlers

		/// <summary>
		/// Only Design-type files are reported, and DesignerCreated is raised even when the host
		/// resolves to null.
		/// </summary>
		void DesignerIndexService_DesignerOpened(object sender, FileInformationEventArgs e)
		{
			if (e.FileInfo == null || e.FileInfo.Type != DesignerType.Design)
			{
				return;
			}

			var designer = GetDesignerHost(e.FileInfo);
			// Fully qualified because this namespace defines its own DesignerEventArgs, which
			// would otherwise be picked.
			DesignerCreated?.Invoke(this, new System.ComponentModel.Design.DesignerEventArgs(designer));

			// If the index already treats the opened file as active, the change is also reported
			// here, with no previous designer.
			var activeDesigner = mDesignerIndexService.GetActiveDesigner();
			if (activeDesigner == e.FileInfo)
			{
				ActiveDesignerChanged?.Invoke(this, new ActiveDesignerEventArgs(null, designer));
			}
		}

		void DesignerIndexService_DesignerClosing(object sender, FileInformationEventArgs e)
		{
			if (e.FileInfo == null || e.FileInfo.Type != DesignerType.Design)
			{
				return;
			}

			var designer = GetDesignerHost(e.FileInfo);
			DesignerDisposed?.Invoke(this, new System.ComponentModel.Design.DesignerEventArgs(designer));
		}

		/// <summary>
		/// There is no Design-type filter here. The event is suppressed only when the new file
		/// yields no host, and the old host may be null.
		/// </summary>
		void DesignerIndexService_ActiveDesignerChanged(object sender, DesignerChangedFileInformationEventArgs e)
		{
			var newDesigner = GetDesignerHost(e.NewFileInfo);
			if (newDesigner != null)
			{
				var oldDesigner = GetDesignerHost(e.OldFileInfo);
				ActiveDesignerChanged?.Invoke(this, new ActiveDesignerEventArgs(oldDesigner, newDesigner));
			}
		}

		#endregion
	}
}
