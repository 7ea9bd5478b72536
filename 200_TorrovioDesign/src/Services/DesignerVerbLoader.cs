/*
 * Builds the verb lists shown for a component. The first list is the designer's own verbs, each
 * filtered through the verb validator against the component's parent id. The second is a set of
 * debug-editor verbs, one for each editor registered for the component's type, each checked by the
 * same validator. A debug-editor verb carries the component id and its editor. Clicking one goes
 * to DebugEditorVerbExecute, which looks up the live component in the runtime's component
 * dictionary and passes it to that editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;

using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Design.Services
{
	/// <summary>
	/// <see cref="IDesignerVerbLoader"/> implementation.
	/// </summary>
	[Service(typeof(IDesignerVerbLoader))]
	public class DesignerVerbLoader : IDesignerVerbLoader
	{
		private readonly IComponentInfoService mComponentInfoService;
		private readonly IDesignerVerbValidator mDesignerVerbValidator;
		private readonly IDebugEditorService mDebugEditorService;
		private readonly IRuntimeService mRuntimeService;

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DesignerVerbLoader"/> class.
		/// </summary>
		/// <param name="componentInfoService">An instance of <see cref="IComponentInfoService"/>.</param>
		/// <param name="designerVerbValidator">An instance of <see cref="IDesignerVerbValidator"/>.</param>
		/// <param name="debugEditorService">An instance of <see cref="IDebugEditorService"/>.</param>
		/// <param name="runtimeService">An instance of <see cref="IRuntimeService"/>.</param>
		public DesignerVerbLoader(IComponentInfoService componentInfoService,
			IDesignerVerbValidator designerVerbValidator,
			IDebugEditorService debugEditorService,
			IRuntimeService runtimeService)
		{
			this.mComponentInfoService = componentInfoService;
			this.mDesignerVerbValidator = designerVerbValidator;
			this.mDebugEditorService = debugEditorService;
			this.mRuntimeService = runtimeService;
		}

		#endregion

		#region IDesignerVerbLoader

		/// <summary>
		/// Gets the designer verbs.
		/// </summary>
		/// <param name="component"><see cref="IComponent"/> instance.</param>
		/// <returns><see cref="DesignerVerb"/> collection.</returns>
		public IEnumerable<DesignerVerb> GetVerbs(IComponent component)
		{
			if (component == null)
			{ throw new ArgumentNullException(nameof(component)); }

			var designerHost = component.Site.GetService<IDesignerHost>(true);
			// Null when the host has no designer for the component or the designer exposes no
			// verbs, and either case yields an empty result.
			var originalVerbs = designerHost.GetDesigner(component)?.Verbs;

			if (originalVerbs == null)
			{ return Array.Empty<DesignerVerb>(); }

			// Get component id
			var compId = this.mComponentInfoService.GetUniqueId(component);
			// The LINQ query is deferred, so the validator runs each time the result is enumerated
			// and reflects the debugger state at that moment.
			return from v in originalVerbs.Cast<DesignerVerb>()
				   where this.mDesignerVerbValidator.IsValid(v, compId.ParentId)
				   select v;
		}

		/// <summary>
		/// Gets the debug editor designer verbs.
		/// </summary>
		/// <param name="component"><see cref="IComponent"/> instance.</param>
		/// <returns><see cref="DesignerVerb"/> collection.</returns>
		public IEnumerable<DesignerVerb> GetDebugEditorVerbs(IComponent component)
		{
			if (component == null)
			{ throw new ArgumentNullException(nameof(component)); }

			var componentType = this.mComponentInfoService.GetComponentType(component);
			var editors = this.mDebugEditorService.GetEditors(componentType);
			// With no editors, the method returns early and the unique id lookup is never made.
			if (!editors.Any())
			{ return Array.Empty<DesignerVerb>(); }

			// Unlike GetVerbs, this list is built eagerly, so validation happens once, at call
			// time.
			List<DesignerVerb> verbs = new List<DesignerVerb>();
			var compId = this.mComponentInfoService.GetUniqueId(component);

			foreach (var editor in editors)
			{
				// Each verb has DebugEditorVerbExecute as its click handler and keeps the
				// component id and editor needed later.
				var eachVerb = new DebugEditorDesignerVerb(editor.Verb, compId, editor, DebugEditorVerbExecute);

				// we call IsValid method with DesignerVerb object because no changes required in DesignerVerbValidator
				if (mDesignerVerbValidator.IsValid(eachVerb, compId.ParentId))
					verbs.Add(eachVerb);
			}

			return verbs;
		}

		#endregion IDesignerVerbLoader

		/// <summary>
		/// Event handler for Debug Editor verb item clicked event.
		/// </summary>
		/// <param name="sender"><see cref="DebugEditorDesignerVerb"/>.</param>
		/// <param name="args">Event arguments.</param>
		private void DebugEditorVerbExecute(object sender, EventArgs args)
		{
			// Clicks from any other kind of sender are ignored.
			if (sender is not DebugEditorDesignerVerb debugEditorDesignerVerb) return;
			var designComponentDictionary = mRuntimeService.GetRuntimeService<IComponentDictionaryService>();

			// When the runtime offers no component dictionary, the click does nothing.
			if (designComponentDictionary == null) return;
			var component = designComponentDictionary.Get(debugEditorDesignerVerb.ComponentId, true);

			debugEditorDesignerVerb.Editor.Edit(component);
		}
	}
}
