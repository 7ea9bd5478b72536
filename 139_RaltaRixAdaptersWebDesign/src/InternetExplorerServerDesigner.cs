/*
 * Designer for an Internet Explorer server window that connects web interrogation to the adapter's
 * design surface. Initialization validates the component, adds the Select Element and HTML Table
 * Designer modes if they are missing, makes sure a running-target list service exists and adds
 * this server to it, then registers the legacy web controls tab. Hit testing depends on the mode:
 * Debug Matching and Replace Control work from the debugger's selected control, while every other
 * mode hands off to the designer of the loaded document once that document is at least
 * interactive. A View Source verb shows the browser document's source in a dialog.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Adapters.Web.Design.Tabs;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Security;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Web.Design.Forms;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Adapters.Web.Design
{
	/// <summary>
	/// Summary description for InternetExplorerServerDesigner.
	/// </summary>
	public class InternetExplorerServerDesigner : WindowDesigner, IDynamicTabAdapterDesigner
	{
		#region Instance Variables

		private InternetExplorerServer mInternetExplorerServer;

		#endregion

		#region Properties

		public InternetExplorerServer InternetExplorerServer
		{ get { return mInternetExplorerServer; } }

		#endregion

		#region IDynamicTabAdapterDesigner Implementation

		public Type GetTabType(DynamicDesignerTabType tabType)
		{
			if (tabType == DynamicDesignerTabType.LegacyWebControls)
				return typeof(WebControlsTab);

			return null;
		}

		/// <summary>
		/// Only the legacy web controls tab is accepted, and the passed type is ignored; any other
		/// tab type throws NotSupportedException.
		/// </summary>
		public void SetTabType(DynamicDesignerTabType tabType, Type type)
		{
			if (tabType == DynamicDesignerTabType.LegacyWebControls)
				return;
			throw new NotSupportedException();
		}

		#endregion

		#region Base Overrides

		public override void Initialize(IComponent component)
		{
			mInternetExplorerServer = component as InternetExplorerServer;
			if (mInternetExplorerServer == null)
				throw new Torrovio.Exceptions.BaseApplicationException(
					"Component does not inherit from InternetExplorerServer."
				);

			base.Initialize(component);

			// Because of the Contains checks, a mode that is already present, for example one
			// added by an earlier server designer, is not added again.
			if (!InterrogationService.Modes.Contains("Select Element"))
				this.InterrogationService.AddMode("Select Element");
		
			if (!InterrogationService.Modes.Contains("HTML Table Designer"))
				this.InterrogationService.AddMode("HTML Table Designer");

			InterrogationService.ShowCreateGlobalWebPageOption = true;


			// The list service is created only when the lookup finds none; after that, each
			// initialized server is added to it as a target.
			if (this.RunningInternetExplorerListService == null)
				CreateRunningInternetExplorerListService();
			RunningInternetExplorerListService.AddTarget(this.InternetExplorerServer);

			AddTabPages();
		}

		private void CreateRunningInternetExplorerListService()
		{
			// Both the service container and a target designer container must be available; if
			// either is missing, ServiceNotAvailableException is thrown naming the absent type.
			IServiceContainer serviceContainer =
				this.Adapter.Site.GetService(typeof(IServiceContainer)) as IServiceContainer;
			if (serviceContainer == null)
				throw new ServiceNotAvailableException(typeof(IServiceContainer));

			ITargetDesignerContainer targetDesignerContainer = 
				serviceContainer.GetService(typeof(ITargetDesignerContainer)) as ITargetDesignerContainer;

			if (targetDesignerContainer == null)
				throw new ServiceNotAvailableException(typeof(ITargetDesignerContainer));

			IRunningTargetListService<InternetExplorerServer> service = 
				new RunningTargetListService<InternetExplorerServer>();
			// Registered under the generic interface type, which is the same key the
			// RunningInternetExplorerListService property looks up.
			serviceContainer.AddService(typeof(IRunningTargetListService<InternetExplorerServer>), service);
		}

		private void AddTabPages()
		{
			IServiceContainer serviceContainer =
				this.Adapter.Site.GetService<IServiceContainer>(true);

			IDynamicTabAdapterDesigner adapterWebControlsTab =
				serviceContainer.GetService<IDynamicTabAdapterDesigner>(false);

			// The first designer to get here registers itself as the tab provider; later ones call
			// SetTabType on the existing provider, which returns without change for the legacy
			// tab.
			if (adapterWebControlsTab == null)
                serviceContainer.AddService<IDynamicTabAdapterDesigner>(this, false);
			else
				adapterWebControlsTab.SetTabType(DynamicDesignerTabType.LegacyWebControls, typeof(WebControlsTab));

			IDynamicTabController dynamicTabController =
				this.Adapter.Site.GetService<IDynamicTabController>(true);

			dynamicTabController.AddDesignerTab(DynamicDesignerTabType.LegacyWebControls);
		}

		private IRunningTargetListService<InternetExplorerServer> RunningInternetExplorerListService
		{
			get
			{ return this.GetService(typeof(IRunningTargetListService<InternetExplorerServer>)) as IRunningTargetListService<InternetExplorerServer>; }
		}



		public override Type GetControlType()
		{
			// With a browser present the control type is WebBrowser, otherwise WebDocument;
			// Replace Control hit testing compares the selected control against this type.
			return (this.InternetExplorerServer.Browser != null) ?
				typeof(RaltaRix.Adapters.Web.Controls.WebBrowser) : typeof(WebDocument);
		}

		public override IInterrogationTargetDesigner GetDesignerAtPoint(Point point, String mode)
		{
			IInterrogationTargetDesigner designer = null;

			// In Debug Matching this designer is chosen when AllowSelection permits it; otherwise
			// the hit test falls through to the document designer at the point.
			if (mode == "Debug Matching")
			{
				IControl control = MatchRuleDebuggerService.SelectedControl;
				// With nothing selected in the match rule debugger, both special modes return
				// null.
				if (control != null)
				{
					if (AllowSelection(mode))
						designer = this;

					if (designer == null)
					{
						designer = this.GetDocumentDesigner();
						if (designer != null)
							designer = designer.GetDesignerAtPoint(point, mode);
					}
				}
			}
			else if (mode == "Replace Control")
			{
				IControl control = MatchRuleDebuggerService.SelectedControl;
				if (control != null)
				{
					// Replace Control prefers the document's designer; this designer is used only
					// as a fallback, and only if the selected control's type is assignable from
					// this control type, e.g. a selected WebDocument when no browser is present.
					designer = this.GetDocumentDesigner();
					if (designer != null)
						designer = designer.GetDesignerAtPoint(point, mode);

					if (designer == null && control.GetType().IsAssignableFrom(this.GetControlType()))
						designer = this;
				}
			}
			else
			{
				designer = this.GetDocumentDesigner();
					if (designer != null)
						designer = designer.GetDesignerAtPoint(point, mode);
			}

			return designer;
		}

		protected virtual IInterrogationTargetDesigner GetDocumentDesigner()
		{
			IInterrogationTargetDesigner designer = null;

				// No document designer is returned until the document exists and its ready state
				// has reached Interactive, so hit tests on a page that is still loading yield
				// null.
				if (this.InternetExplorerServer.Document != null
					&& this.InternetExplorerServer.Document.ReadyState >= RaltaRix.Adapters.Web.WebBase.Targets.ReadyState.Interactive)
				{
					designer = TargetDesignerContainer.GetDesigner(this.InternetExplorerServer.Document) as IInterrogationTargetDesigner;
				}

			return designer;
		}

		protected override void AddVerbs(System.Collections.Generic.IList<DesignerVerb> verbs)
		{
			base.AddVerbs(verbs);
			verbs.Add(new DesignerVerb("View Source", new EventHandler(OnViewSource)));
		}

		protected void OnViewSource(object sender, EventArgs args)
		{
			if (this.InternetExplorerServer != null
				&& this.InternetExplorerServer.Browser != null
				&& this.InternetExplorerServer.Browser.Document != null)
			{
				HtmlDocument htmlDocument = this.InternetExplorerServer.Browser.Document;
        
				// Any failure while reading the source or showing the dialog is published to
				// diagnostics and reported with the same message shown when no document is
				// available.
				try
				{
					String source = htmlDocument.Source;

					ViewSourceForm viewSourceForm = new ViewSourceForm(source);
					UIService.ShowDialog(viewSourceForm);
				}
				catch (Exception e)
				{
					Diagnostic.PublishException(e);
					this.UIService.ShowMessage("Unable to view source.", "Error");
				}
			}
			else
				this.UIService.ShowMessage("Unable to view source.", "Error");
		}

		#endregion
	}
}
