/*
 * Decides whether a designer verb may be shown for a design component, in two stages. First, the
 * verb's scope flags must allow the current debugger state. Second, the component's file must
 * support modification; if it does not, an extended verb passes only if it declares read-only
 * designer support, and a plain verb passes only if its type comes from an assembly the helper
 * recognises as Torrovio.
 */
using System;
using System.ComponentModel.Design;

using RaltaRix.Design;
using Torrovio.Core.AssemblyServices;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Design.Services
{
	/// <summary>
	/// A service that checks runtime and/or design-time conditions to help validate whether or not a command (actions to apply to an object) 
	/// can be displayed to a user. This is achieved using the following equation: isValid = globalCondition(AND)dynamicCondition.
	/// </summary>
	[Service(typeof(IDesignerVerbValidator))]
	public class DesignerVerbValidator : IDesignerVerbValidator
	{
		private readonly IWorkspaceIndexService mWorkspaceIndexService;
		private readonly ICapabilitiesService mCapabilitiesService;
		private readonly IAssemblyHelperService mAssemblyHelperService;
		private readonly IDebuggerService mDebuggerService;

		/// <summary>
		/// Initializes a new instance of the <see cref="DesignerVerbValidator"/> class.
		/// </summary>
		/// <param name="workspaceIndexService">An instance of <see cref="IWorkspaceIndexService"/>.</param>
		/// <param name="capabilitiesService">An instance of <see cref="ICapabilitiesService"/>.</param>
		/// <param name="assemblyHelperService">An instance of <see cref="IAssemblyHelperService"/>.</param>
		/// <param name="debuggerService">An instance of <see cref="IDebuggerService"/>.</param>
		public DesignerVerbValidator(IWorkspaceIndexService workspaceIndexService, ICapabilitiesService capabilitiesService,
			IAssemblyHelperService assemblyHelperService, IDebuggerService debuggerService)
		{
			this.mWorkspaceIndexService = workspaceIndexService;
			this.mCapabilitiesService = capabilitiesService;
			this.mAssemblyHelperService = assemblyHelperService;
			this.mDebuggerService = debuggerService;
		}

		/// <summary>
		/// Validates the verb for visibility and state to display and sets the visible/enabled states for the action.
		/// isValid = globalCondition AND dynamicCondition.
		/// </summary>
		/// <param name="verb">A verb to be validated.</param>
		/// <param name="designComponentId">Component identity id.</param>
		/// <returns>A value indicating whether the verb avaible for the designer.</returns>
		public bool IsValid(DesignerVerb verb, ComponentIdentity designComponentId)
		{
			if (verb == null)
				throw new ArgumentNullException(nameof(verb));

			if (ComponentIdentity.IsNullOrEmpty(designComponentId))
				throw new ArgumentNullException(nameof(designComponentId));

			var extendedVerb = verb as ExtendedDesignerVerb;
			// Plain verbs and extended verbs without a scope are treated as Always.
			var scope = extendedVerb?.Scope ?? DesignerVerbScope.Always;

			// Inactive requires DesignTime, Paused requires Debug, and any other state requires
			// Always. A verb scoped only to DesignTime is therefore hidden while the debugger is
			// paused.
			switch (mDebuggerService.State)
			{
				case DebuggerState.Inactive:
					if (!scope.HasFlag(DesignerVerbScope.DesignTime))
						return false;
					break;
				case DebuggerState.Paused:
					if (!scope.HasFlag(DesignerVerbScope.Debug))
						return false;
					break;
				default:
					if (!scope.HasFlag(DesignerVerbScope.Always))
						return false;
					break;
			}

			// The component identity's string form is used as the workspace file id, and the
			// file's path drives the modification check below.
			var file = mWorkspaceIndexService.GetFileById(designComponentId.ToString());

			// On a modifiable file, every verb that passed the scope check is valid.
			if (mCapabilitiesService.SupportsModification(file.Path))
				return true;

			// Check if we are dealing with an internal assembly
			// Extended designer verb support ReadOnly designers, so we need to enable edit verb if it's the case
			if (extendedVerb != null)
				return extendedVerb.SupportsReadOnlyDesigner;

			// If the verb is not an extended one, check if it's a Torrovio verb
			var wrapper = mAssemblyHelperService.CreateWrapper(verb.GetType().Assembly);
			// For a plain verb on a read-only file, the result depends only on the assembly that
			// defines the verb's type.
			return mAssemblyHelperService.IsTorrovioAssembly(wrapper);
		}
	}
}
