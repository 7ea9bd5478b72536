using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.ProjectAnalysis.Services
{
	/// <summary>
	/// Keeps the analysis model of the open project: one <see cref="AutomationModel"/> per automation file, the
	/// global container and the other design components with the ids of their components. The model is built from
	/// the workspace's files when the workspace opens (then <see cref="CacheReady"/>); later requests read again
	/// the files whose checksum changed, were added or removed (then <see cref="CacheUpdated"/>), unless updates
	/// are paused. While the cache is locked, other threads wait for it.
	/// </summary>
	[Service(typeof(IProjectModelService))]
	[Service(typeof(IProjectModelCacheBridge))]
	public class ProjectModelService : IProjectModelService, IProjectModelCacheBridge, IDisposable
	{
		private readonly IAutomationModelCreator mAutomationModelCreator;
		private readonly IComponentInfoService mComponentInfoService;
		private readonly IFileService mFileService;
		private readonly ILogger mLogger;
		private readonly object mCacheLock = new object();
		private IWorkspaceIndexService mWorkspaceIndexService;
		private ProjectModel mProjectModel;
		private int mPauseCount;

		public ProjectModelService(IWorkspaceIndexService workspaceIndexService, IAutomationModelCreator automationModelCreator,
			IComponentInfoService componentInfoService, IFileService fileService, ILogger logger)
		{
			this.mWorkspaceIndexService = workspaceIndexService;
			this.mAutomationModelCreator = automationModelCreator;
			this.mComponentInfoService = componentInfoService;
			this.mFileService = fileService;
			this.mLogger = logger;

			this.mWorkspaceIndexService.Opened += this.WorkspaceIndexService_Opened;
			this.mWorkspaceIndexService.Closed += this.WorkspaceIndexService_Closed;
		}

		public event EventHandler CacheReady;

		public event CacheUpdatedEventHandler CacheUpdated;

		public ProjectModel GetProjectModel()
		{
			IEnumerable<FileInformation> updatedFiles;
			bool ready;
			ProjectModel model;
			lock (this.mCacheLock)
			{
				ready = this.mProjectModel == null;
				if (ready)
				{
					this.mProjectModel = new ProjectModel { GlobalContainer = new DesignComponentModel() };
				}

				updatedFiles = ready || this.mPauseCount == 0 ? this.Update() : Array.Empty<FileInformation>();
				model = this.mProjectModel;
			}

			if (ready)
			{
				this.CacheReady?.Invoke(this, EventArgs.Empty);
			}
			else if (updatedFiles.Any())
			{
				this.CacheUpdated?.Invoke(this, new CacheUpdatedEventArgs(updatedFiles));
			}

			return model;
		}

		public AutomationModel GetAutomationModel(ComponentIdentity automationId)
		{
			if (ComponentIdentity.IsNullOrEmpty(automationId))
			{
				throw new ArgumentNullException(nameof(automationId));
			}

			return this.GetProjectModel().Automations.TryGetValue(automationId, out var automation) ? automation : null;
		}

		public void PauseUpdates()
		{
			Interlocked.Increment(ref this.mPauseCount);
		}

		public void ResumeUpdates()
		{
			if (Interlocked.Decrement(ref this.mPauseCount) < 0)
			{
				Interlocked.Exchange(ref this.mPauseCount, 0);
			}
		}

		public void LockCache()
		{
			Monitor.Enter(this.mCacheLock);
		}

		public void UnlockCache()
		{
			Monitor.Exit(this.mCacheLock);
		}

		public void Dispose()
		{
			if (this.mWorkspaceIndexService != null)
			{
				this.mWorkspaceIndexService.Opened -= this.WorkspaceIndexService_Opened;
				this.mWorkspaceIndexService.Closed -= this.WorkspaceIndexService_Closed;
				this.mWorkspaceIndexService = null;
			}
		}

		private void WorkspaceIndexService_Opened(object sender, WorkspaceOpenedEventArgs e)
		{
			this.Clear();
			try
			{
				this.GetProjectModel();
			}
			catch (Exception ex)
			{
				this.mLogger.LogError<ProjectModelService>(StudioLoggerConsts.ANALYSIS, ex, "Error building the project model.");
			}
		}

		private void WorkspaceIndexService_Closed(object sender, EventArgs e)
		{
			this.Clear();
		}

		private void Clear()
		{
			lock (this.mCacheLock)
			{
				this.mProjectModel = null;
			}
		}

		/// <summary>
		/// Reads the design component files that are new or changed since the last update and drops the models of
		/// the files that are gone. Returns the files read.
		/// </summary>
		private IEnumerable<FileInformation> Update()
		{
			var updated = new List<FileInformation>();
			var present = new HashSet<ComponentIdentity>();
			foreach (var file in this.mWorkspaceIndexService.GetAllFiles())
			{
				var id = new ComponentIdentity(file.Id);
				try
				{
					if (!this.mComponentInfoService.IsDesignComponent(id))
					{
						continue;
					}

					present.Add(id);
					var checksum = this.GetChecksum(file.Path);
					if (this.GetCachedModel(id)?.Checksum == checksum)
					{
						continue;
					}

					this.Remove(id);
					var model = this.mAutomationModelCreator.GetModelFromFile(file);
					model.Checksum = checksum;
					if (this.mComponentInfoService.IsDesignComponentKind(id, DesignComponentKind.Automation))
					{
						this.mProjectModel.Automations[id] = model;
					}
					else
					{
						var designComponent = new DesignComponentModel { Id = model.Id, Checksum = checksum };
						designComponent.ComponentIds.AddRange(model.ComponentIds);
						if (this.mComponentInfoService.IsDesignComponentKind(id, DesignComponentKind.GlobalContainer))
						{
							this.mProjectModel.GlobalContainer = designComponent;
						}
						else
						{
							this.mProjectModel.NonAutomations[id] = designComponent;
						}
					}

					updated.Add(file);
				}
				catch (Exception ex)
				{
					this.mLogger.LogError<ProjectModelService>(StudioLoggerConsts.ANALYSIS, ex, "Error reading design component file: '" + file.Path + "'");
				}
			}

			foreach (var id in this.mProjectModel.Automations.Keys.Concat(this.mProjectModel.NonAutomations.Keys).Where(id => !present.Contains(id)).ToList())
			{
				this.Remove(id);
			}

			if (!ComponentIdentity.IsNullOrEmpty(this.mProjectModel.GlobalContainer.Id) && !present.Contains(this.mProjectModel.GlobalContainer.Id))
			{
				this.mProjectModel.GlobalContainer = new DesignComponentModel();
			}

			return updated;
		}

		private DesignComponentModel GetCachedModel(ComponentIdentity id)
		{
			if (this.mProjectModel.Automations.TryGetValue(id, out var automation))
			{
				return automation;
			}

			if (this.mProjectModel.NonAutomations.TryGetValue(id, out var designComponent))
			{
				return designComponent;
			}

			return this.mProjectModel.GlobalContainer.Id == id ? this.mProjectModel.GlobalContainer : null;
		}

		private void Remove(ComponentIdentity id)
		{
			this.mProjectModel.Automations.Remove(id);
			this.mProjectModel.NonAutomations.Remove(id);
		}

		private string GetChecksum(string path)
		{
			using (var sha = SHA256.Create())
			{
				return Convert.ToBase64String(sha.ComputeHash(this.mFileService.ReadAllBytes(path)));
			}
		}
	}
}
