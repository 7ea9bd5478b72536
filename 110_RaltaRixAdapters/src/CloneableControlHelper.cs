/*
 * Manages the prototype and clone relationship for one owning control; a helper whose mPrototype
 * is null treats its owner as the prototype. Clones are produced through the IClonedInstanceBroker
 * service, registered, and added to the owner's Clones list. String keys are tracked in
 * IControlKeyManager, scoped by the owner's unique id. Both services are looked up lazily through
 * the prototype's adapter and cached. SetNextKey queues a keyed clone on the prototype,
 * MakePrototype swaps a design-time clone into the prototype role, and Dispose undoes a clone's
 * registrations.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Reflection;
using Torrovio.Exceptions;
using RaltaRix.Diagnostics;
using RaltaRix.Automation;
using RaltaRix.Controls;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Security;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Provides cloning behavior for RaltaRix Controls and UI Adapters.
	/// </summary>
	public class CloneableControlHelper : IDisposable
	{
		public const string SIMPLE_KEY = "Key";
		public const string ACTIVE_KEY = "Active";

		private IControlKeyManager mControlKeyManager;
		private IClonedInstanceBroker mClonedInstanceBroker;
		private string mKey;
		private ICloneableControl mPrototype;
		private ICloneableControl mNextKey;
		private ControlList mClones;
		private ICloneableControl mOwner;
		private bool mIsDisposed;

		public  bool NextKeySet { get; set; }

		/// <summary>
		/// Constructs a new instance of CloneableControlHelper with the given owner.
		/// </summary>
		/// <param name="owner">The owner of this helper instance.</param>
		/// <exception cref="BaseApplicationException">If owner is null</exception>
		public CloneableControlHelper(ICloneableControl owner)
		{
			// A null owner is rejected with BaseApplicationException rather than
			// ArgumentNullException.
			if (owner == null)
				throw new BaseApplicationException ("Owner control cannot be null");

			var keyTypesMap = new Hashtable();
			mOwner = owner;
			var attributes = (ProvidesKeyAttribute[]) Attribute.GetCustomAttributes (owner.GetType(), typeof (ProvidesKeyAttribute), true);
			foreach(var attribute in attributes)
				keyTypesMap[attribute.Name] = attribute;
			var smartKeyAttributes = (ProvidesSmartKeyAttribute[]) Attribute.GetCustomAttributes (owner.GetType(), typeof (ProvidesSmartKeyAttribute), true);
			foreach(var attribute in smartKeyAttributes)
				keyTypesMap[attribute.Name] = attribute as ProvidesKeyAttribute;
		}

		/// <summary>
		/// Releases all resources used by the CloneableControlHelper.
		/// </summary>
		public void Dispose ()
		{
			// mIsDisposed is set before any work, so a second call, including one reached through
			// mOwner.Dispose below, does nothing.
			if(!mIsDisposed)
			{
				mIsDisposed = true;

				// Prototype falls back to the owner, so for a prototype this checks the owner's
				// own Site; without a Site nothing is released.
				if(Prototype != null && Prototype.Site != null)
				{
					// A missing key pairing surfaces as InvalidOperationException, which is only
					// traced so that disposal continues; mKey is cleared either way.
					try
					{
						if(mKey != null)
						{
							var ownerIdentity = ClonedInstanceSite.GetUniqueId (mOwner);
							ControlKeyManager.DisassociateKeyWithControl(ownerIdentity, mKey);
						}
					}
					catch (InvalidOperationException iex)
					{
						Diagnostic.TraceInfo(TraceCategory.ADAPTERS, @"CloneableControlHelper.Dispose, The given control and key combination does not exist while disassociating key with control.");
						Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, iex.ToString());
					}
					mKey = null;

					// Only clones unregister from the broker, leave the prototype's Clones list
					// and dispose their owner.
					if(IsPrototype == false)
					{
						IClonedInstanceBroker clonedInstanceBroker = null;
						// The broker getter throws when the service is missing; that exception is
						// caught so the rest of the clone cleanup still runs.
						try
						{
							clonedInstanceBroker = ClonedInstanceBroker;
						}
						catch(RaltaRix.ServiceNotAvailableException ex)
						{
							Diagnostic.TraceInfo(TraceCategory.ADAPTERS, @"CloneableControlHelper.Dispose, ClonedInstanceBroker service not available, so there's no need to unregister this instance.");
							Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, ex.ToString());
						}
						if(clonedInstanceBroker != null)
						{
							clonedInstanceBroker.UnregisterInstance (mOwner);
						}
						if(Prototype.Clones != null && Prototype.Clones.SyncRoot != null)
						{
							// Locked on the list's SyncRoot because every disposing clone edits
							// the same prototype list.
							lock(Prototype.Clones.SyncRoot)
							{
								Prototype.Clones.Remove(mOwner);
							}
						}

						if (mOwner != null)
						{
							mOwner.Dispose();
							mOwner = null;
						}
					}
					else
					{
						mPrototype = null;
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets the (optional) string key for this control (or its prototype).
		/// </summary>
		/// <value></value>
		public virtual string Key
		{
			get {return mKey; }
			// The first key associates the owner with it, and a later different key reassociates
			// it from the old one. Assigning the current key again makes no call. Any of these can
			// throw ServiceNotAvailableException.
			set 
			{
				if(value == null)
					throw new ArgumentNullException("key", "Key cannot be null.");

				ComponentIdentity ownerIdentity = ClonedInstanceSite.GetUniqueId(mOwner);

				if(mKey == null)
					ControlKeyManager.AssociateKeyWithControl(ownerIdentity, mOwner, value);
				else if(mKey != value)
					ControlKeyManager.ReassociateKeyWithControl (ownerIdentity, mOwner, mKey, value);

				mKey = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="ControlList">ControlList</see> containing all known clones for the current instance of this helper.
		/// </summary>
		/// <value></value>
		public virtual ControlList Clones
		{
			get
			{
				if(mClones == null)
					mClones = new ControlList(mOwner.Parent);
				return mClones;
			}
		}

		/// <summary>
		/// Gets the current prototype for this control.
		/// </summary>
		/// <value></value>
		public virtual ICloneableControl Prototype
		{
			get 
			{ 
				// With no prototype set, the owner stands as its own prototype, so this returns
				// null only when mOwner is null as well.
				if(mPrototype == null)
					return mOwner;

				return mPrototype; 
			}

			set { mPrototype = value; }
		}

		/// <summary>
		/// Answers if this control represents a prototype (as opposed to a clone) by checking for the existence of a prototype. If the prototype is null, then this instance is the prototype.
		/// </summary>
		/// <value></value>
		public virtual bool IsPrototype
		{
			get
			{ return mPrototype == null; }
		}

		/// <summary>
		/// Returns an instance to the IControlKeyManager service.
		/// </summary>
		/// <value></value>
		/// <exception cref="ServiceNotAvailableException"/>
		public virtual IControlKeyManager ControlKeyManager
		{
			get
			{
				// A successful lookup is cached, but a failed one is not, so each later access
				// retries and throws again. GetService swallows lookup errors, so every failure
				// surfaces here as ServiceNotAvailableException.
				if(mControlKeyManager == null)
				{
					mControlKeyManager = GetService(typeof(IControlKeyManager)) as IControlKeyManager;
					if(mControlKeyManager == null)
						throw new ServiceNotAvailableException("Unable to retrieve IControlKeyManager service.");
				}
				return mControlKeyManager;
			}
		}

		/// <summary>
		/// Gets the IClonedInstanceBroker service instance of the current control.
		/// </summary>
		/// <value>An <see cref="IClonedInstanceBroker"/> interface instance.</value>
		/// <exception cref="ServiceNotAvailableException"/>
		public virtual IClonedInstanceBroker ClonedInstanceBroker
		{
			get
			{
				if(mClonedInstanceBroker == null)
				{
					mClonedInstanceBroker = GetService(typeof(IClonedInstanceBroker)) as IClonedInstanceBroker;
					if(mClonedInstanceBroker == null)
						throw new ServiceNotAvailableException("Unable to retrieve IClonedInstanceBroker service.");
				}
				return mClonedInstanceBroker;
			}
		}

		/// <summary>
		/// Returns the next clone's key
		/// </summary>
		public ICloneableControl NextKey
		{
			get { return mNextKey; }
			set { mNextKey = value; }
		}

		/// <summary>
		/// Returns the current control's prototype.
		/// </summary>
		/// <returns></returns>
		public ICloneableControl GetPrototype ()
		{
			// Prototype already returns mOwner when no prototype is set, so both branches yield
			// the same value as Prototype.
			if (Prototype != null)
				return Prototype;
			else
				return mOwner;
		}

		/// <summary>
		/// Programmatically creates a clone of the current control. This does not set the necessary attribute to indicate it 
		/// should be in the hierarchy and is usually reserved
		/// for internal use unless you know what you're doing.
		/// </summary>
		/// <returns><see cref="CloneableControl">CloneableControl</see> instance.</returns>
		public virtual ICloneableControl CreateClone ()
		{
			// The clone is made from the owner's identity and tracked in the owner's Clones list,
			// but its Prototype is set to this helper's Prototype rather than to the owner.
			ComponentIdentity ownerIdentity = ClonedInstanceSite.GetUniqueId(mOwner);
			var clone = (ICloneableControl) ((Services.ICloningService)ClonedInstanceBroker).CloneInstance(ownerIdentity);
			ClonedInstanceBroker.RegisterInstance(clone);
			Clones.Add(clone);
			clone.Prototype = Prototype;
			Diagnostic.TraceInfo(TraceCategory.KEYS, clone.Adapter as IDesignComponent, clone,$"CreateClone - new clone has id: {ownerIdentity}");

			return clone;
		}

		/// <summary>
		/// Registers a control by name that is used as a template for all instances of corresponding control type. This
		/// method will not create a prototype, it only stores a reference of the control for later cloning.
		/// </summary>
		/// <param name="control"><see cref="CloneableControl">CloneableControl</see> instance</param>
		/// <exception cref="BaseApplicationException"/>
		/// <exception cref="ArgumentNullException"/>
		public virtual void RegisterCloneBlueprint(IComponent control)
		{
			if(control == null)
				throw new ArgumentNullException("control");

			ClonedInstanceBroker.RegisterCloneBlueprint(control);
		}

		public void SetNextKey (string key)
		{
			// An uncreated prototype takes the key itself and sets NextKeySet instead of queuing a
			// clone: SetNextKey("A") on it gives it Key "A" and creates nothing.
			if (IsPrototype && !mOwner.IsCreated) 
			{
				Key = key;
				NextKeySet = true;
				return;
			}

			// Only one queued clone may wait in the prototype's NextKey: once SetNextKey("A")
			// fills it, SetNextKey("B") throws until NextKey is null again.
			if (Prototype.NextKey != null)
				throw new BaseApplicationException ("A control has already been created and enqueued");

			ComponentIdentity ownerIdentity = ClonedInstanceSite.GetUniqueId(mOwner);
			// A key already tied to a control under the owner's id is refused.
			if(ControlKeyManager.IsKeyAssociatedWithControl(ownerIdentity, key))
				throw new BaseApplicationException ("A form with this key has already been created");

			Prototype.NextKey = CreateClone ();
			Prototype.NextKey.Key = key;
		}

		public bool IsKeyAssigned (string key)
		{
			ComponentIdentity ownerIdentity = ClonedInstanceSite.GetUniqueId(mOwner);
			return ControlKeyManager.IsKeyAssociatedWithControl(ownerIdentity, key);
		}

		public ICloneableControl GetControlByKey (string key)
		{
			ComponentIdentity ownerIdentity = ClonedInstanceSite.GetUniqueId(mOwner);
			// The as-cast yields null both when no control has the key and when the keyed control
			// is not an ICloneableControl.
			ICloneableControl control = ControlKeyManager.GetControl (ownerIdentity, key) as ICloneableControl;
			return control;
		}

		public bool IsKeyAssignedOrSetNextKey (string key)
		{
			// A false result means no control had the key and SetNextKey has now given it to a new
			// queued clone or to the uncreated prototype.
			ICloneableControl control = GetControlByKey (key);
			if (control == null)
				SetNextKey (key);
			return control != null;
		}

		public void MakePrototype ()
		{
			MakePrototype (mOwner);
		}

		public static void MakePrototype(ICloneableControl control)
		{
			MakePrototype (control.Target);
		}

		public static void MakePrototype (ITarget target)
		{
			var parent = target.ParentTarget;
			// Parents are processed first, so outer targets swap before inner ones.
			if (parent != null)
				MakePrototype (parent);

			if (target.Control == null)
				return;

			var adapter = target.Control.Adapter;
			if (adapter == null)
				return;

			if (!adapter.DesignTime || !target.Control.IsCreated || !(target.Control is IKeyProvider))
				return;

			var t = target as Target;
			// The target must be a concrete Target, and its control must either use keys or have
			// IsXrayClone set.
			if (t == null || (!((IKeyProvider) t.Control).UseKeys && !t.IsXrayClone))
				return;

			var control = target.Control as ICloneableControl;
			if (control == null)
				return;

			var prototype = control.Prototype;
			if (prototype == null || prototype == control)
				return;

			SwapPrototype (control, prototype);
		}

		private static void SwapPrototype (ICloneableControl clone, ICloneableControl prototype)
		{
			// The clone list is copied first because it is cleared below and rebuilt from this
			// copy, leaving out the swapped clone.
			IControl[] clonesArray = prototype.Clones.ToArray ();

			ITarget cloneTarget = clone.Target;
			ITarget prototypeTarget = prototype.Target;

			clone.Detach (false);

			prototype.Clones.Clear ();
			prototype.Detach (false);
			// The prototype is attached to the clone's target first and then, if it had one, to
			// its own former target.
			prototype.Attach (cloneTarget);
			
			if (prototypeTarget != null) 
				prototype.Attach (prototypeTarget);

			foreach (ICloneableControl c in clonesArray)
				if (c != clone)
					prototype.Clones.Add (c);

			prototype.NotifyMatchingService ();
		}

		private object GetService(System.Type serviceType)
		{
			try
			{
				// Services always resolve through the prototype's adapter, so clones use the
				// prototype's container; any exception is published and turned into null.
				object service = Prototype.Adapter.ServiceContainer.GetService(serviceType);
				return service;
			}
			catch (Exception ex)
			{
				Diagnostic.PublishException(ex);
				return null;
			}
		}
	}
}
