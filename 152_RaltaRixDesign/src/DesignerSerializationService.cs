/*
 * Provides the designer's copy and paste serialization on top of the host's
 * ComponentSerializationService. Serialize filters the objects through a copy-paste helper, taken
 * from the root designer or from a host service, then prepends a serialization options object and
 * writes each item into a new store. Deserialize expects such a store, marks the helper as pasting
 * while it runs and recreates the components in the host's container. Both methods look up their
 * services on every call and throw ServiceNotAvailableException when one is absent.
 */
namespace RaltaRix.Design {
using System;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Collections;
using RaltaRix;

public class DesignerSerializationService : IDesignerSerializationService, IDisposable {
	private IServiceProvider mServiceProvider;
	private bool mDisposed;

	public DesignerSerializationService(IServiceProvider serviceProvider) {
		if (serviceProvider == null) {
			throw new ArgumentNullException("serviceProvider");
		}

		mServiceProvider = serviceProvider;
	}

	public void Dispose() {
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	protected virtual void Dispose(bool disposing) {
		if (!this.mDisposed) {
			if (disposing)
				mServiceProvider = null;
		}
		mDisposed = true;
	}

	object IDesignerSerializationService.Serialize(ICollection objects) {
        // A null collection is treated as empty. With nothing to serialize, no options object is
        // added and the store stays empty.
        if (objects == null) {
		    objects = new object[0];
		} 

		ComponentSerializationService serializationService = 
			 mServiceProvider.GetService(typeof(ComponentSerializationService)) 
			as ComponentSerializationService;

		if (serializationService == null) {
			throw new ServiceNotAvailableException(typeof(ComponentSerializationService));
		}

		IDesignerHost host = mServiceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
		if (host == null) {
			throw new ServiceNotAvailableException(typeof(IDesignerHost));
		}

		// The helper can veto the copy by returning null, in which case no store is created.
		ICopyPasteSerialization helper = GetSerializationHelper(host);
		if (helper != null) {
			objects = helper.GetSelectedComponents(objects);
			if (objects == null) {
				return null;
			}
		}

		using (DesignerComponentSerializationStore store = (DesignerComponentSerializationStore)serializationService.CreateStore()) {
			ArrayList objectsToSerialize = new ArrayList(objects);
			// The options object goes first so it is serialized before the components, and an
			// existing one at index 0 is kept rather than duplicated. The arguments are true for
			// XML namespaces, false for property cloning, false for user-code status and null for
			// required namespaces.
			if (objectsToSerialize.Count > 0 && (!(objectsToSerialize[0] is global::RaltaRix.Design.DesignerSerializationOptions))) {
				objectsToSerialize.Insert(0, new global::RaltaRix.Design.DesignerSerializationOptions(true, false, false, null));
			}

			// serialize each object in the collection.
			foreach (object obj in objectsToSerialize) {
				serializationService.Serialize(store, obj);
			}

			return store;
		}
	}

	/// <summary>
	/// Anything that is not a SerializationStore is rejected; the data is then cast to
	/// DesignerComponentSerializationStore.
	/// </summary>
	ICollection IDesignerSerializationService.Deserialize(object serializationData) {
		if (!(serializationData is SerializationStore)) {
			throw new ArgumentException("Data must be of SerializationStore type.", "serializationData");
		}

		ComponentSerializationService serializationService = 
			mServiceProvider.GetService(typeof(ComponentSerializationService)) 
			as ComponentSerializationService;

		if (serializationService == null) {
			throw new ServiceNotAvailableException(typeof(ComponentSerializationService));
		}

		IDesignerHost host = mServiceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
        
		if (host == null) {
			throw new ServiceNotAvailableException(typeof(IDesignerHost));
		}

		ICopyPasteSerialization helper = GetSerializationHelper(host);
		if (helper != null) {
			helper.StartPasteDeserialization();
		}
		// The finally block clears the pasting flag even when deserialization throws, so the
		// helper reports Pasting only during a paste.
		try {
			using (DesignerComponentSerializationStore store = (DesignerComponentSerializationStore) serializationData) {
				return serializationService.Deserialize(store, host.Container);
			}
		} finally {
			if (helper != null) {
				helper.EndPasteDeserialization();
			}
		}
	}

	/// <summary>
	/// The root component's designer takes precedence and the registered ICopyPasteSerialization
	/// service is the fallback. A null result means no filtering and no paste flags.
	/// </summary>
	private ICopyPasteSerialization GetSerializationHelper(IDesignerHost host) {
		ICopyPasteSerialization helper = host.GetDesigner(host.RootComponent) as ICopyPasteSerialization;
		if (helper == null) {
			helper = host.GetService(typeof(ICopyPasteSerialization)) as ICopyPasteSerialization;
		}

		return helper;
	}

	#region Nested class: DesignerSerializationOptions

	/// <summary>
	/// Serialization options placed as the first object of a serialized collection.
	/// </summary>
	internal sealed class DesignerSerializationOptions {
		/// <summary>
		/// Every field is readonly and set only here, so an instance cannot change after
		/// construction.
		/// </summary>
		public DesignerSerializationOptions(bool includeXmlNamespaces, bool cloneProperties, bool respectUserCodeStatus, IList requiredNamespaces) {
			this.IncludeXmlNamespaces = includeXmlNamespaces;
			this.CloneProperties = cloneProperties;
			this.RespectUserCodeStatus = respectUserCodeStatus;
			this.RequiredNamespaces = requiredNamespaces;
		}

		public readonly bool IncludeXmlNamespaces;
		public readonly bool CloneProperties;
		public readonly bool RespectUserCodeStatus;
		public readonly IList RequiredNamespaces;
	}

	#endregion

}
}
