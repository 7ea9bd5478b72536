/*
 * Exposes a read-only dynamic "Component" property that finds a live component inside adapter
 * containers. Setting BaseTypeName, or completing deserialization, resolves the type through the
 * site's ITypeResolutionService and then creates or retypes that property. GetPropertyValue
 * gathers adapters from the component index, adding adapters that automators depend on while unit
 * testing is active. GetMatchingComponent then picks the first component of the base type that
 * passes the ControlName or ActualTypeName test. Until a base type resolves, every lookup yields
 * null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;

using Torrovio.Exceptions;
using Torrovio.RaltaRix.Services;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Utils.Extensions;
using RaltaRix.Reflection;
using RaltaRix.Serialization;

namespace RaltaRix.UnitTesting
{
	/// <summary>
	/// Component to assist in unit test cases
	/// </summary>
	[Scope(ConnectableScope.Local, true)]
	[ToolboxItem(true)]
	[ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
	public class UnitTestHelper : Component, IDynamicMemberProvider, RaltaRix.DynamicMembers.IDynamicPropertyHandler, IPostDeserialization
	{
		/// <summary>
		/// Holds the "Component" dynamic property that ResolveComponentType adds; it is created in
		/// the constructor with this helper as owner.
		/// </summary>
		private DynamicMemberCollection mDynamicMembers;
		/// <summary>
		/// Stays null until ResolveComponentType succeeds. GetPropertyValue returns early while it
		/// is null, so GetMatchingComponent never sees it unset.
		/// </summary>
		private Type mBaseType;
		private string mBaseTypeName;

		/// <summary>
		/// Gets the dynamic members.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public DynamicMemberCollection DynamicMembers
		{
			get { return mDynamicMembers; }
		}

		/// <summary>
		/// Gets or sets the type of the base.
		/// </summary>
		/// <value>The type of the base.</value>
		[Description("Type of component to be retrieved. The 'Component' property has to be an instance of this type.")]
		public string BaseTypeName
		{
			get { return mBaseTypeName; }
			set
			{
				mBaseTypeName = value;
				// Resolution runs on every assignment, so an unresolvable name throws here once
				// the helper is sited. Without a site, the name is only stored and is resolved
				// again by OnDeserializationComplete.
				ResolveComponentType();
			}
		}

		/// <summary>
		/// Gets or sets the type name of the actual control to find.
		/// </summary>
		/// <value>The type of the actual.</value>
		[Description("Actual type of control to find. If specified, the control will need to be exactly this type and also be an instance of BaseTypeName.")]
		public string ActualTypeName { get; set; }

		/// <summary>
		/// Gets or sets the name of the control to find.
		/// </summary>
		/// <value>The name of the control.</value>
		[Description("Name of control to find. If specified, the control's name must match and also be an instance of BaseTypeName. This will be prioritized over ActualTypeName.")]
		public string ControlName { get; set; }

		/// <summary>
		/// Gets or sets the name of the tracked object.
		/// </summary>
		/// <value>The name of the tracked object.</value>
		[Description("Name of adapter that will be used to find a matching control. If specified and adapter does not exist, Component will be null.")]
		public string AdapterName { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="UnitTestHelper"/> class.
		/// </summary>
		public UnitTestHelper()
			: base()
		{
			mDynamicMembers = new DynamicMemberCollection(this);
		}

		private void ResolveComponentType()
		{
			// Quietly skips when there is no name or no site to ask; the stored name stays and can
			// be resolved later.
			if (String.IsNullOrEmpty(mBaseTypeName))
				return;

			if (Site == null)
				return;

			ITypeResolutionService trs = Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
			if (trs == null)
				throw new ServiceNotAvailableException(typeof(ITypeResolutionService));

			mBaseType = trs.GetType(mBaseTypeName);
			if (mBaseType == null)
				throw new BaseApplicationException("Could not resolve type: " + mBaseTypeName);

			// Reuses an existing "Component" property and changes its type only when it differs.
			// Setting the same BaseTypeName again leaves the property untouched, and a different
			// one retypes it instead of adding a duplicate.
			DynamicPropertyInfo dpi = Reflector.GetDynamicProperty("Component", this) as DynamicPropertyInfo;
			if (dpi == null)
			{
				mDynamicMembers.AddProperty("Component", mBaseType, true, false, false);
			}
			else if (dpi.PropertyType != mBaseType)
			{
				dpi.ChangePropertyType(mBaseType);
			}
		}

		/// <summary>
		/// Determines whether [is adapter] [the specified design comp].
		/// </summary>
		/// <param name="designComp">The design comp.</param>
		/// <returns>
		/// 	<c>true</c> if [is adapter] [the specified design comp]; otherwise, <c>false</c>.
		/// </returns>
		private bool IsAdapter(IDesignComponent designComp)
		{
			if (designComp == null)
				throw new ArgumentNullException("designComp");

			// Matches by interface full name, so any type implementing an interface with exactly
			// that name counts as an adapter.
			foreach (Type t in designComp.GetType().GetInterfaces())
			{
				if (t.FullName == "RaltaRix.Adapters.IAdapter")
					return true;
			}
			return false;
		}
		
		private bool IsAutomation(IDesignComponent designComp)
		{
			if (designComp == null)
				throw new ArgumentNullException("designComp");
			return designComp is RaltaRix.Automation.Automator;
		}

		/// <summary>
		/// Gets the value of a dynamic property.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="source">The source of the request, which may be used to modifying how the
		/// dynamic property behaves (for example, a property could return different values in design
		/// mode vs. runtime).</param>
		/// <returns>
		/// Value of the dynamic property.
		/// </returns>
		public object GetPropertyValue(string propertyName, string source)
		{
			// Returns null until a base type is resolved. propertyName and source are not
			// consulted, so every dynamic property name runs the same lookup.
			if (mBaseType == null)
				return null;

			// The index service is requested as required, while the test status service is
			// optional; when it is absent, dependency adapters are never added.
			IComponentIndexService cis = Site.GetService<IComponentIndexService>(true);
			ITestStatusService tss = Site.GetService<ITestStatusService>(false);
			List<IDesignComponent> automatorDCs = new List<IDesignComponent>();
			List<IDesignComponent> adapterDCs = new List<IDesignComponent>();

			IComponent requestedComponent = null;

			// get all the adapter and automation instances
			foreach (IDesignComponent dc in cis.GetDesignComponents())
			{
				// A component that is both an adapter and an automator is listed only as an
				// adapter.
				if (IsAdapter(dc))
					adapterDCs.Add(dc);
				else if (IsAutomation(dc))
					automatorDCs.Add(dc);
			}

			// when unit testing is active, also include adapters that automations depend on
			if (tss != null && tss.GetStatus() == TestStatus.UnitTestActive)
			{
				// Dependencies are resolved by id through the index. Missing, non-adapter or
				// already listed entries are skipped, so an adapter reached from two automators
				// appears only once.
				foreach (IDesignComponent automator in automatorDCs)
				{
					ICollection<DesignComponentDependency> hash = automator.ComponentInfo.Dependencies;
					foreach (DesignComponentDependency ddc in hash)
					{
						// get the dependant object
						IDesignComponent dep = cis.GetInstance(ddc.Id) as IDesignComponent;
						if (dep != null && IsAdapter(dep) && !adapterDCs.Contains(dep))
							adapterDCs.Add(dep);
					}
				}
			}

			// A named adapter ends the search either way. The first adapter with that name is
			// searched without checking IsRunning. If no adapter has the name, the result is null
			// with no fallback to other adapters.
			if (!String.IsNullOrEmpty(AdapterName))
			{
				// get design comp with a matching name and get its matching component
				IDesignComponent dc = adapterDCs.FirstOrDefault(a => a.Name == AdapterName);
				if (dc != null)
					requestedComponent = GetMatchingComponent(dc);
				return requestedComponent;
			}

			if (requestedComponent != null)
				return requestedComponent;

			// go through all design components (adapters) and try to locate control with
			// requested name and/or type and that was opened, e.g. runtime instance created (not asleep)
			foreach (IDesignComponent dcomp in adapterDCs)
			{
				// Only running adapters are searched, in index order, and the first one holding a
				// match wins.
				if (!dcomp.IsRunning)
					continue;

				requestedComponent = GetMatchingComponent(dcomp);
				if (requestedComponent != null)
					break;
			}

			return requestedComponent;
		}

		private IComponent GetMatchingComponent(IDesignComponent designComponent)
		{
			IComponent requestedComponent = null;

			// Scans every component in the adapter's container and returns the first base-type
			// instance that passes the name or type test.
			foreach (IComponent comp in designComponent.Site.Container.Components)
			{
				if (mBaseType.IsInstanceOfType(comp))
				{
					// if a name is specified match to name and if actual type is specified
					// match type too
					bool componentFound;
					// ControlName outranks ActualTypeName: with ControlName "a" and any
					// ActualTypeName, only the site name is compared. ActualTypeName must equal
					// the full type name exactly, so a subclass of that type does not match.
					if (!String.IsNullOrEmpty(ControlName))
					{
						componentFound = (comp.Site.Name == ControlName);
					}
					else if (!String.IsNullOrEmpty(ActualTypeName))
					{
						componentFound = (ActualTypeName == comp.GetType().FullName);
					}
					else
					{
						// With neither filter set, the first base-type instance in container order
						// is taken.
						componentFound = true;
					}

					if (componentFound)
					{
						requestedComponent = comp;
						break;
					}
				}
			}

			return requestedComponent;
		}

		#region IDynamicPropertyHandler Members

		/// <summary>
		/// Sets the value of a dynamic property.
		/// </summary>
		/// <param name="propertyName">Name of the property.</param>
		/// <param name="newValue">The new value.</param>
		/// <param name="source">The source of the request, which may be used to modifying how the
		/// dynamic property behaves (for example, a property could return different values in design
		/// mode vs. runtime).</param>
		public void SetPropertyValue(string propertyName, object newValue, string source)
		{
			// Always throws; values can only be read through GetPropertyValue.
			throw new BaseApplicationException("This control only supports read-only dynamic properties. SetPropertyValue() should never be called.");
		}

		#endregion IDynamicPropertyHandler Members

		#region IPostDeserialization Members

		public void OnDeserializationComplete(object sender)
		{
			// Runs resolution again, so a BaseTypeName stored while no site was present still gets
			// its "Component" property once this is called.
			ResolveComponentType();
		}

		#endregion
	}

}
