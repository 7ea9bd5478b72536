/*
 * Serves as the design surface's registry of extender providers and is also an extender itself,
 * adding Id and UniqueId properties to every component. Ids live in one table keyed by component
 * instance, so GetId and SetId share that state and GetUniqueId builds on both. Registered
 * providers are kept in two parallel lists created on the first registration, and
 * GetExtenderProviders always reports this service alongside them.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Resources;

using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using System.Collections.Generic;
using RaltaRix.Runtime;
using Torrovio.Core.Shared.Services;

namespace RaltaRix.Utils {
	/// <summary>
	/// This class supports the EndpointComponent container on design surfaces.  
	/// </summary>
	[ProvideProperty("Id", typeof(IComponent))]
	[ProvideProperty("UniqueId", typeof(IComponent))]
	public class ImportExtenderService : IExtenderProviderService, IExtenderListService, IExtenderProvider {
		/// <summary>
		/// Stores a list of provides.
		/// </summary>
		protected ArrayList mExtenderProviders;
		/// <summary>
		/// Stores the types of the providers.
		/// </summary>
		private ArrayList   mExtenderProviderTypes;
		/// <summary>
		/// Maps each component instance to its ComponentIdentity; a component with no entry reads
		/// back as ComponentIdentity.Empty through GetId.
		/// </summary>
		protected Hashtable mComponentIdentitys = new Hashtable();

		#region Ext Props

		/// <summary>
		/// Extender propert method for theId property.
		/// </summary>
		/// <param name="c">Represents the Component that is being asked for.</param>
		/// <returns>
		/// 	<para>
		/// 		Returns a <see cref="ComponentIdentity" /> value representing the components'Id property value or ComponentIdentity.Empty if none currently exist.
		/// 	</para> 
		/// </returns>
		[ExtendedProperty(true)]
		public ComponentIdentity GetId(IComponent c) {
			if (c == null)
				throw new ArgumentNullException("c");

			ComponentIdentity result;
			if (!this.mComponentIdentitys.ContainsKey(c)) {
				result = ComponentIdentity.Empty;
			} else {
				result = (ComponentIdentity)this.mComponentIdentitys[c];
			}

			return result;
		}

		/// <summary>
		/// Extender property method to set the Id property.
		/// </summary>
		/// <param name="c">Represents the component that the caller is setting the property value for.</param>
		/// <param name="id">Represents the new value.</param>
		[ExtendedProperty(true)]
		public void SetId(IComponent c, ComponentIdentity id) {
			if (c == null) {
				throw new ArgumentNullException("c");
			}
			// The indexer adds or overwrites, so setting an Id twice keeps only the last value.
			mComponentIdentitys[c] = id;
		}

		/// <summary>
		/// Extender propert method for the UniqueId property.
		/// </summary>
		/// <param name="c">Represents the Component that is being asked for.</param>
		/// <returns>
		/// 	<para>
		/// 		Returns a <see cref="ComponentIdentity" /> value representing the components' Id, prefixed with the Id of its root component.
		/// 	</para> 
		/// </returns>
		[ExtendedProperty(true)]
		public ComponentIdentity GetUniqueId(IComponent c) {
			// The cast requires the component to be sited in an IsolatedContainer; a component
			// sited anywhere else makes the cast throw.
			IsolatedContainer container = (IsolatedContainer)c.Site.Container;
			if (container.RootComponent == c)
				return GetId(c);
			else
				return new ComponentIdentity(this.mComponentIdentitys[container.RootComponent]?.ToString() + @"\" + GetId(c));
		}
		#endregion

		#region IExtenderProviderService

		/// <summary>
		/// Registers a provider once: the lists are created lazily with room for ten, and a
		/// provider already present is ignored so its type is not recorded twice.
		/// </summary>
		public void AddExtenderProvider(IExtenderProvider provider) {
			if (mExtenderProviders == null) {
				mExtenderProviders = new ArrayList(10);
				mExtenderProviderTypes = new ArrayList(10);
			}

			if (!mExtenderProviders.Contains(provider)) {
				mExtenderProviders.Add(provider);
				mExtenderProviderTypes.Add(provider.GetType());
			}
		}

		public void RemoveExtenderProvider(IExtenderProvider provider) {
			if (mExtenderProviders != null)
				mExtenderProviders.Remove(provider);
		}
		#endregion
		
		#region IExtenderListService
		/// <summary>
		/// Retrieves an array of extender providers currently registered within the environment.
		/// </summary>
		/// <returns>
		/// <para>
		///  Returns an <see cref="IExtenderProvider[]" /> array indicating the extender proveders.
		/// </para> 
		/// </returns>
		public System.ComponentModel.IExtenderProvider[] GetExtenderProviders() {
			if (mExtenderProviders == null)
				return new IExtenderProvider[] {this};
			// Works on a copy so the inserted entry leaves the registered list untouched; this
			// service goes first unless it was registered itself, in which case it keeps its
			// registered position.
			ArrayList providers = new ArrayList(mExtenderProviders);
			if (!providers.Contains(this))
				providers.Insert(0, this);
			return (IExtenderProvider[])providers.ToArray(typeof(IExtenderProvider));
		}
		#endregion

		#region IExtenderProvider

		/// <summary>
		/// Every object is extendable, so Id and UniqueId appear on all components.
		/// </summary>
		public bool CanExtend(Object extendee) {
			return true;
		}
		#endregion
	}
}
