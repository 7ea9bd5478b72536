/*
 * Designer for a web adapter that rejects other adapter types, supplies a web-specific
 * interrogation service, and offers the legacy web controls tab. After base initialization it
 * registers itself as the tab provider only if the service container has none yet, so an existing
 * provider is kept.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Windows.Design;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Adapters.Web.Design
{
	/// <summary>
	/// Summary description for WebAdapterDesigner.
	/// </summary>
	public class WebAdapterDesigner : WindowsAdapterBaseDesigner, IDynamicTabAdapterDesigner
	{
		#region Instance Variables

		private WebAdapter mAdapter;

		#endregion

		#region IDynamicTabAdapterDesigner Implementation

		public Type GetTabType(DynamicDesignerTabType tabType)
		{
			if (tabType == DynamicDesignerTabType.LegacyWebControls)
				return typeof(Adapters.Web.Design.Tabs.WebControlsTab);

			return null;
		}

		/// <summary>
		/// Only the legacy web controls tab is accepted, and the given type is ignored; other tab
		/// types throw NotSupportedException.
		/// </summary>
		public void SetTabType(DynamicDesignerTabType tabType, Type type)
		{
			if (tabType == DynamicDesignerTabType.LegacyWebControls)
				return;
            throw new NotSupportedException();
		}

		#endregion

		#region Instance Overrides

		public override void Initialize(IComponent component)
		{
			mAdapter = component as WebAdapter;
			if (mAdapter == null)
				throw new System.NotSupportedException(
					"The WebAdapterDesigner can only support classes that inherit from WebAdapter."
				);

			base.Initialize(component);

			AddTabPages();
		}

		/// <summary>
		/// The service receives this designer as its target provider, together with the adapter
		/// checked in Initialize.
		/// </summary>
		protected override InterrogationService CreateInterrogationService()
		{ return new WebInterrogationService(mAdapter, this); }

		private void AddTabPages()
		{
			IServiceContainer serviceContainer =
				mAdapter.Site.GetService<IServiceContainer>(true);

			IDynamicTabAdapterDesigner adapterWebControlsTab =
				serviceContainer.GetService<IDynamicTabAdapterDesigner>(false);

			if (adapterWebControlsTab == null)
				serviceContainer.AddService<IDynamicTabAdapterDesigner>(this, false);
		}

		#endregion
	}
}
