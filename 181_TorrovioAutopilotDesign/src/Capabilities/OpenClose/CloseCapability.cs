/*
 * Asks the user what to close and hands the work to another capability: the active designer
 * through ICloseProjectItemCapability, or the close-all and close-all-but-this capabilities. The
 * choice list is rebuilt on each Execute from mCapabilities. When a designer is active, its
 * scope-qualified name is inserted at index 0. When none is active, "Close all but this" is
 * removed. The option strings double as the switch labels in ExecuteCapability.
 */
using Torrovio.Autopilot.Design.Capabilities.OpenClose.CloseAll;
using Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenCloseProjectItem;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.Capabilities.OpenClose
{
	[Service(typeof(ICloseCapability), ServiceType.Capability)]
	public class CloseCapability : BaseCapability, ICloseCapability
	{
		private const string CLOSE_ALL_CAPABILITY = "Close all";
		private const string CLOSE_ALL_BUT_THIS_CAPABILITY = "Close all but this";
		private IDesignerIndexService mDesignerIndexServiceService;
		private IStudioScopedAutomationHelper mStudioScopedAutomationHelper;
		/// <summary>
		/// A template that is copied on every Execute, so the inserts and removals there never
		/// alter it.
		/// </summary>
		private readonly string[] mCapabilities = new[] { CLOSE_ALL_CAPABILITY, CLOSE_ALL_BUT_THIS_CAPABILITY };

		public CloseCapability(IDIProvider diProvider)
			: base(diProvider)
		{ }

		protected IDesignerIndexService DesignerIndexService => mDesignerIndexServiceService ?? (mDesignerIndexServiceService = DIProvider.GetInstance<IDesignerIndexService>());
		protected IStudioScopedAutomationHelper StudioScopedAutomationHelper => mStudioScopedAutomationHelper ?? (mStudioScopedAutomationHelper = DIProvider.GetInstance<IStudioScopedAutomationHelper>());

		public override void Execute()
		{
			List<string> capabilities = new List<string>(mCapabilities);
			var activeDesigner = DesignerIndexService.GetActiveDesigner();
			string activeDesignerName = null;

			if (activeDesigner == null)
			{
				capabilities.Remove(CLOSE_ALL_BUT_THIS_CAPABILITY);
			}
			else
			{
				activeDesignerName = StudioScopedAutomationHelper.GetScopeQualifiedName(activeDesigner.Id);
				// Example: with active designer "X", the list becomes [X, Close all, Close all but
				// this], and choosing 1 resolves to "Close all" through the string lookup below.
				capabilities.Insert(0, activeDesignerName);
			}

			int selectedOption = AutopilotController.GetUserChoice("What would you like to close?",
				capabilities.ToArray());

			// Cancelled
			if (selectedOption < 0 || IsCanceled)
			{
				return;
			}

			// Index 0 means the designer name only when one was inserted. Without an active
			// designer, index 0 is "Close all" and falls through to the string lookup.
			if (selectedOption == 0 && activeDesigner != null)
			{
				// Handing the name in as capability input makes CloseProjectItemCapability skip
				// its own prompt for which item to close.
				ExecuteCapability<ICloseProjectItemCapability>(capability => capability.DesignerName = activeDesignerName);
				return;
			}

			string capabilityType = capabilities[selectedOption];
			ExecuteCapability(capabilityType);
		}

		/// <summary>
		/// Any string other than the two constants is ignored without a response.
		/// </summary>
		protected internal void ExecuteCapability(string capabilityType)
		{
			switch (capabilityType)
			{
				case CLOSE_ALL_CAPABILITY:
					ExecuteCapability<ICloseAllCapability>();
					return;

				case CLOSE_ALL_BUT_THIS_CAPABILITY:
					ExecuteCapability<ICloseAllButThisCapability>();
					return;
			}
		}
	}
}
