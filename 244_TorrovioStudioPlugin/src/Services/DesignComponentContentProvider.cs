using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using Torrovio.RaltaRix.Services;
using Torrovio.Design;

namespace Torrovio.Studio.Plugin.Services
{
	/// <summary>
	/// Service for retrieving IDesignComponent content.
	/// </summary>
	[Service(typeof(IDesignComponentContentProvider), ServiceType.Singleton, SupportedContainers.Studio)]
	public class DesignComponentContentProvider : IDesignComponentContentProvider
	{
		#region Constructors

		public DesignComponentContentProvider(IWorkspaceIndexService workspaceIndexService, IPersistenceService persistenceService, ILogger logger)
		{
			mWorkspaceIndexService = workspaceIndexService;
			mPersistenceService = persistenceService;
			mLogger = logger;
		}
		#endregion Constructors

		#region IDesignComponentContentProvider Implementation
		/// <summary>
		/// Gets the IDesignComponent content based on the designCompId, calls overloaded method.
		/// </summary>
		/// <param name="designCompId">The design component id.</param>
		/// <param name="data">The content of the component.</param>
		/// <returns>True if the data was returned; false otherwise.</returns>
		public bool TryGetContent(string designCompId, out string data)
		{
			// A whitespace-only id throws as well, even though it is not null.
			if (string.IsNullOrWhiteSpace(designCompId))
			{
				throw new ArgumentNullException("designCompId");
			}

			var fileInfo = mWorkspaceIndexService.GetFileById(designCompId);
			// An id missing from the workspace index is reported through the return value and an
			// error log entry, not an exception.
			if (fileInfo == null)
			{
				data = null;
				mLogger.LogError<DesignComponentContentProvider>(StudioLoggerConsts.STUDIO, $"{nameof(DesignComponentContentProvider)} Unable to get file for Id: {designCompId}");
				return false;
			}
			return TryGetContentByPath(fileInfo.Path, out data);
		}
		/// <summary>
		/// Gets the IDesignComponent content based on the path.
		/// </summary>
		/// <param name="path">The path to the component file.</param>
		/// <param name="data">The content of the component.</param>
		/// <returns>True if the data was returned; false otherwise.</returns>
		public bool TryGetContentByPath(string path, out string data)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				throw new ArgumentNullException("path");
			}
			// Returns true whenever Load returns, whatever value it yields. An exception from Load
			// propagates to the caller.
			data = mPersistenceService.Load(path);
			return true;
		}
		#endregion IDesignComponentContentProvider Implementation

		#region Fields

		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private readonly IPersistenceService mPersistenceService;
		private readonly ILogger mLogger;

		#endregion Fields
	}
}
