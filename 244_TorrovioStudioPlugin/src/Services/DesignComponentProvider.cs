using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;

namespace Torrovio.Studio.Plugin.Services
{
	/// <summary>
	/// Component Dictionary event source for adding design components to the dictionary.
	/// </summary>
	[Service(typeof(IDesignComponentProvider), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Designer)]
	public class DesignComponentProvider : IDesignComponentProvider
	{
		#region Constructors

		public DesignComponentProvider(IDesignComponentLoader designCompLoader, IWorkspaceIndexService workspaceIndexService, ILogger logger)
		{
			mDesignCompLoader = designCompLoader;
			mWorkspaceIndexService = workspaceIndexService;
			mLogger = logger;
		}
		#endregion Constructors

		#region IDesignComponentProvider Implementation
		/// <summary>
		/// Returns a new IDesignComponent from an project item.
		/// </summary>
		/// <param name="designCompId">The design component id.</param>
		/// <param name="designComponent">The IDesignComponent to retrieve. Null if not found.</param>
		/// <param name="requiresInitialization">Whether an IInitializable Initialize method needs to be called by the consuming class during the TryResolve method</param>
		/// <returns>True if the identity was found; otherwise false.</returns>
		public virtual bool TryGet(ComponentIdentity designCompId, out IDesignComponent designComponent, out bool requiresInitialization)
		{
			// A null or empty identity throws instead of returning false.
			if (ComponentIdentity.IsNullOrEmpty(designCompId))
			{
				throw new ArgumentNullException("designCompId");
			}
			// This provider never asks for initialization, which matches Initialize always
			// throwing.
			requiresInitialization = false;

			string id = designCompId.ToString();
			// An id absent from the workspace index is expected for user-created controls, so it
			// is logged at debug level only.
			if (mWorkspaceIndexService.GetFileById(id) == null)
			{
				designComponent = null;
				mLogger.LogDebug<DesignComponentProvider>(StudioLoggerConsts.STUDIO, $"{nameof(DesignComponentProvider)}.{nameof(TryGet)} - Called for Id: {designCompId} but no design component with that id is available.  This is a valid case for user-initialed control creation.");
				return false;
			}

			mLogger.LogDebug<DesignComponentProvider>(StudioLoggerConsts.STUDIO, $"{nameof(DesignComponentProvider)}.{nameof(TryGet)} - Called for Id: {designCompId}.  Loading TypeInfo...");
			designComponent = mDesignCompLoader.Load(designCompId, true);

			// A null result from the loader is reported as not found.
			return designComponent != null;
		}
		/// <summary>
		/// Initializes the specified design component.
		/// </summary>
		/// <param name="designComponent">The design component.</param>
		/// <exception cref="ApplicationException">Always- design component should not require initialization.</exception>
		public virtual void Initialize(IDesignComponent designComponent)
		{
			// Callers must not call this. TryGet always sets requiresInitialization to false, so
			// it is never needed.
			throw new ApplicationException("Design component should not require initialization.");
		}
		#endregion IDesignComponentProvider Implementation

		#region Fields

		private readonly IDesignComponentLoader mDesignCompLoader;
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private readonly ILogger mLogger;

		#endregion Fields

	}
}
