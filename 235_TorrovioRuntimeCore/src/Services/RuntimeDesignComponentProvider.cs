/*
 * Creates and initializes design components for the runtime, limited to components of the open
 * project whose context matches the running runtime. TryGet decides whether a component may be
 * loaded and creates it through the design component loader. Initialize then applies environment
 * overrides and initializes the component. When the component is a Windows Forms control, that
 * work is scheduled on the runtime's message loop instead of running on the calling thread.
 */
#region Using Directives

using RaltaRix.Design;

using Torrovio.Core.ComponentServices;
using Torrovio.Core.Environments;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

using System;

#endregion Using Directives

namespace Torrovio.Runtime.Core.Services;

/// <summary>
/// A design component runtime provider implementation.
/// </summary>
[Service(typeof(IDesignComponentProvider), ServiceType.Singleton, SupportedContainers.Runtime)]
public class RuntimeDesignComponentProvider
	: IDesignComponentProvider
{
	#region Private Fields

	/// <summary>
	/// This loader both creates components in TryGet and initializes them in InternalInitialize.
	/// </summary>
	private readonly IDesignComponentLoader mDesignCompLoader;
	private readonly IDIProvider mDIProvider;
	private readonly IContextHelperService mContextService;
	private readonly IProjectContentService mProjectContentService;

	#endregion Private Fields

	#region Constructors

	/// <summary>
	/// Initializes a new instance of the <see cref="RuntimeDesignComponentProvider"/> class.
	/// </summary>
	/// <param name="designCompLoader">The design component loader.</param>
	/// <param name="diProvider">The DI provider.</param>
	/// <param name="contextService">The context service.</param>
	/// <param name="projectContentService">the ProjectContentService</param>
	public RuntimeDesignComponentProvider(IDesignComponentLoader designCompLoader, IDIProvider diProvider, IContextHelperService contextService, IProjectContentService projectContentService)
	{
		mDesignCompLoader = designCompLoader;
		mDIProvider = diProvider;
		mContextService = contextService;
		mProjectContentService = projectContentService;
	}

	#endregion Constructors

	#region Public Methods

	/// <summary>
	/// Tries to get a design component by the specified design identifier.
	/// </summary>
	/// <param name="designCompId">The design component identifier.</param>
	/// <param name="designComponent">The design component implementation.</param>
	/// <param name="requiresInitialization">If true, the design component should be initialized
	/// prior to using it.</param>
	/// <returns><c>true</c> if the design component was retrieved successfully; otherwise,
	/// <c>false</c>.</returns>
	public bool TryGet(ComponentIdentity designCompId, out IDesignComponent designComponent, out bool requiresInitialization)
	{
		// A null or empty identity throws; a component that is not in the project returns false
		// instead.
		if (ComponentIdentity.IsNullOrEmpty(designCompId))
		{
			throw new ArgumentNullException(nameof(designCompId));
		}

		designComponent		= null;
		requiresInitialization = false;

		// if component is not from the open project, return false
		if (!mProjectContentService.Contains(designCompId.ToString()))
		{
			return false;
		}

		// Only fetch contexts that are valid within the current content context.
		// by default constructor will return Runtime instance.
		var runtime = mDIProvider.GetInstance<IRuntime>();
		// The runtime is resolved on every call, so its ContextId is the current one at the time
		// of the lookup.
		var compCtxId = mContextService.GetContextId(designCompId.ToString());

		// if "the context ids do not match"...
		if (compCtxId != runtime.ContextId)
		{
			// A context mismatch is accepted only when the runtime has no context id and the
			// component is itself a context. For example, runtime id A and component context B
			// returns false, while an empty runtime id with a context component continues.
			if (!string.IsNullOrEmpty(runtime.ContextId) || !mContextService.IsContext(designCompId.ToString()))
			{
				// ...don't load the component
				designComponent			= null;
				requiresInitialization	= false;
				return false;
			}

			// "Robot Runtime  context Id is empty"
			// "The component is a context" (e.g. is a DesignContext and a context ID is empty)

			// continue to load the component...
		}

		designComponent			= mDesignCompLoader.Create(designCompId);
		// requiresInitialization is true exactly when a component was created, which tells the
		// caller to call Initialize next.
		requiresInitialization	= designComponent != null;
		return designComponent != null;
	}

	/// <summary>
	/// Initializes the specified design component.
	/// </summary>
	/// <param name="designComponent">The design component implementation.</param>
	public void Initialize(IDesignComponent designComponent)
	{
		if (designComponent == null)
		{
			throw new ArgumentNullException(nameof(designComponent));
		}

		// If we are INITIALIZING a UI based influencer (i.e. it is a System.Windows.Forms.Control),
		// then we need to ensure we are on the Message Loop thread when we do it
		if (designComponent is System.Windows.Forms.Control)
		{
			// by default constructor will return Runtime instance.
			var runtime = mDIProvider.GetInstance<IRuntime>();
			// A control is initialized through the runtime's message loop rather than directly on
			// the calling thread.
			runtime.MessageLoop.ScheduleInvoke(() => InternalInitialize(designComponent));
		}
		else
		{
			InternalInitialize(designComponent);
		}
	}
	#endregion Public Methods

	#region Private Methods

	private void InternalInitialize(IDesignComponent designComponent)
	{
		// Load environment overrides first!!!
		var overrideLoader = mDIProvider.GetInstance<IDesignComponentOverrideLoader>();
		// Overrides are loaded by the component's UniqueId before Initialize, so initialization
		// sees the overridden values.
		overrideLoader.Load(designComponent.UniqueId);
		mDesignCompLoader.Initialize(designComponent);
		
	}

	#endregion Private Methods
}
