/*
 * A designer for text adapter components. Initialize binds it to an ITextAdapter and subscribes to
 * component-change events. It also registers an interrogation service and the designer itself as
 * design-time services. Changes to the adapter are passed back to the adapter. Property edits on a
 * region match rule, or on region match data that yields one, rematch the adapter's children and
 * then refresh the rule and its view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;

using RaltaRix.Design;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Text.MatchRules;
using RaltaRix.Adapters.Text.Matching;

namespace RaltaRix.Adapters.Text.Design
{
	public class TextAdapterDesigner : AdapterDesigner, ITargetFactoryConfigurationService
	{
		private ITextAdapter mAdapter;
		private TextInterrogationService mInterrogationService;
		private IComponentChangeService mComponentChangeService;


		public override void Initialize(IComponent component)
		{
			base.Initialize (component);
			
			mAdapter = component as ITextAdapter;
			// The as cast gives null for any other component type, so such components are rejected
			// at once.
			if (mAdapter == null)
			{
				throw new NotSupportedException("The HostAdapterDesigner can only support classes that implement ITextAdapter.");
			}

			// Retrieve the IComponentChangeService and hook an event
			// up to it.
			mComponentChangeService = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
			if (mComponentChangeService == null)
			{
				throw new NotSupportedException("The WindowsAdapterDesigner cannot retrieve the IComponentChangeService service.");
			}
			mComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);

			// Establish the interrogation service and register it (and this designer)
			// as services...
			mInterrogationService = new TextInterrogationService(mAdapter);
			// One interrogation instance is registered under both service interfaces.
			AddService(typeof(IInterrogationService), mInterrogationService);
			AddService(typeof(IInterrogationUIService), mInterrogationService);
			AddService(typeof(ITargetFactoryConfigurationService), this);
			
			// Force the base behavior to skip saving the xray checksum file...
			ShouldSaveXrayChecksums = false;
		}

		protected virtual void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			// This is a reference comparison: changes to the adapter go to the adapter and skip
			// the region-rule checks.
			if (e.Component == mAdapter)
			{
				mAdapter.OnComponentChanged(sender, e);
				return;
			}

			// check for region-matchrule change...
			if (e.Member is PropertyDescriptor)
			{
				// Stays null unless the component is a rule or rule data, so unrelated property
				// edits do nothing.
				RegionMatchRule rule = null;
				if (e.Component is RegionMatchRule)
				{
					rule = e.Component as RegionMatchRule;
				}
				else if (e.Component is RegionTextMatchData)
				{
					RegionTextMatchData data = e.Component as RegionTextMatchData;
					rule = data.GetRegionMatchRule();
				}
				if (rule != null)
				{
					this.OnRegionMatchRuleChanged(rule, e.Member.Name);
				}
			}
		}

		private void OnRegionMatchRuleChanged(RegionMatchRule rule, string name)
		{
			// Children are rematched before Refresh and RefreshView run; the changed member's name
			// is not used.
			mAdapter.RematchChildren();
			rule.Refresh();
			rule.RefreshView();
		}

		protected override object GetView()
		{
			throw new NotImplementedException("Legacy adapter designer view no longer supported.");
		}

		#region ITargetFactoryConfigurationService
		public IList<ITargetFactoryConfigurationData> AllFactories
		{
			// Each read returns a new, empty list.
			get { return new List<ITargetFactoryConfigurationData>(); }
		}

		/// <summary>
		/// Ignores both arguments and always returns an empty list.
		/// </summary>
		public IList<ITargetFactoryConfigurationData> SearchFactories(string moduleName, System.Version version)
		{
			return new List<ITargetFactoryConfigurationData>();
		}
		#endregion
	}// EO class...
}// EO namespace...
