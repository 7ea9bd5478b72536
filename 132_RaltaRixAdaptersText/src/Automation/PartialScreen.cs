/*
 * Lets one screen-region definition match several times on the same text screen, each match being
 * a separate instance. The first match attaches the prototype itself. Later matches get clones
 * made through the cloned-instance broker, or a clone queued ahead of time by SetNextKey. The
 * prototype owns the shared state: a SortedList of created instances keyed by CurrentOffset, and
 * the current index. Every instance reaches that state through GetPrototype. OnCreated rebuilds
 * the list after each attach, and the First, Last, Index and Current key lookups read positions
 * from it.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Text.Targets;
using RaltaRix.TypeManagement;
using RaltaRix.Diagnostics;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using RaltaRix.Automation;
using Torrovio.Exceptions;
using System.Drawing;
using System.Diagnostics;

namespace RaltaRix.Adapters.Text.Automation
{
	/// <summary>
	/// Key that selects an instance by its zero-based position in the prototype's offset-sorted
	/// list. GetKeyContext fills it in, and GetKeyInstance resolves it.
	/// </summary>
	public class IndexKey : Key
	{
		private int mValue;

		public int Value
		{
			get
			{
				return this.mValue;
			}
			set
			{
				this.mValue = value;
			}
		}
	}

	/// <summary>
	/// Marker keys that carry no data; GetKeyInstance tells them apart only by their type.
	/// </summary>
	public class CurrentKey : Key {}
	public class FirstKey : Key {}
	public class LastKey : Key {}

	[ToolboxBitmap(typeof(System.Windows.Forms.RichTextBox))]
	[DefaultKey("Current")]
	[ProvidesKey("Current")]
	[ProvidesKey("First")]
	[ProvidesKey("Last")]
	[ProvidesSmartKey("Index", typeof(IndexKey), true)]
	public class PartialScreen : BaseScreen
	{
		#region Public Events

        /// <summary>
        /// Handler-store key objects; the event accessors add and remove handlers under them rather
        /// than through a delegate field.
        /// </summary>
        [EventName("PartialScreenCreated")]
		protected static readonly object PartialScreenCreatedEvent = new object();
        [MemberVisibility(MemberVisibilityLevel.Public)]
		[Synchronicity(Synchronicity.Synchronous)]
		public event PartialScreenCreatedEventHandler PartialScreenCreated
		{
			add
			{
				AddEventHandler(PartialScreenCreatedEvent, value);
			}
			remove
			{
				RemoveEventHandler(PartialScreenCreatedEvent, value);
			}
		}

        [EventName("PartialScreenDestroyed")]
        protected static readonly object PartialScreenDestroyedEvent = new object();
        [MemberVisibility(MemberVisibilityLevel.Public)]
		[Synchronicity(Synchronicity.Synchronous)]
		public event PartialScreenEventHandler PartialScreenDestroyed
		{
			add
			{
				AddEventHandler(PartialScreenDestroyedEvent, value);
			}
			remove
			{
				RemoveEventHandler(PartialScreenDestroyedEvent, value);
			}
		}

		/// <summary>
		/// Raised only when FireMoved is called.
		/// </summary>
		public event EventHandler Moved;

		#endregion

		#region Public Properties

		protected virtual RaltaRix.Adapters.IControlKeyManager ControlKeyManager
		{
			get
			{
				// Fetched from Site on first use and cached; a missing service throws instead of
				// returning null.
				if (mControlKeyManager == null)
				{
					mControlKeyManager = this.Site.GetService (typeof(RaltaRix.Adapters.IControlKeyManager)) as RaltaRix.Adapters.IControlKeyManager;
					if (mControlKeyManager == null)
						throw new Torrovio.Exceptions.BaseApplicationException("Unable to retrieve IControlKeyManager service.");
				}
				return mControlKeyManager;
			}
		}

		protected virtual RaltaRix.Automation.IClonedInstanceBroker ClonedInstanceBroker
		{
			get
			{
				if (mClonedInstanceBroker == null)
				{
					// Fetched lazily from Site like ControlKeyManager, and missing service throws
					// the same way.
					mClonedInstanceBroker = this.Site.GetService (typeof(RaltaRix.Automation.IClonedInstanceBroker)) as RaltaRix.Automation.IClonedInstanceBroker;
					if (mClonedInstanceBroker == null)
						throw new Torrovio.Exceptions.BaseApplicationException("Unable to retrieve IClonedInstanceBroker service.");
				}
				return mClonedInstanceBroker;
			}
		}

		public int CurrentIndex
		{
			get
			{
				// Stored on the prototype so every instance shares one value. GetCurrent reads it
				// as 0 for the prototype and n for Clones[n-1].
				return GetPrototype ().mCurrentIndex;
			}
			set
			{
				GetPrototype ().mCurrentIndex = value;
			}
		}

        [Obsolete]
		[Browsable(false)]
		public int InstanceCount
		{
			get
			{
				PartialScreen prototype = GetPrototype();
				// Counts the sorted list as of its last rebuild, not the live IsCreated state that
				// MatchedScreenCount checks.
				System.Collections.SortedList sl = prototype.SortedPartialScreens;
				lock (sl.SyncRoot)
				{
					return sl.Count;
				}
			}
		}

		[Description("How many instances of this PartialScreen are there currently (prototype plus clones)")]
		public int MatchedScreenCount
		{
			get
			{
				// Counts the live state: the prototype and each clone are counted only if
				// IsCreated is set.
				int count = 0;
				PartialScreen prototype = GetPrototype();
				if (prototype.IsCreated)
					count ++;
				foreach (PartialScreen clone in prototype.Clones)
				{
					if (clone.IsCreated)
						count++;
				}

				return count;
			}
		}

        [Obsolete]
		[Browsable(false)]
		public PartialScreen[] Instances
		{
			get
			{
				PartialScreen prototype = GetPrototype();
				System.Collections.SortedList sl = prototype.SortedPartialScreens;
				lock (sl.SyncRoot)
				{
					// A copy is taken under the lock, so the returned array is in ascending offset
					// order and later re-sorts do not change it.
					System.Collections.ArrayList list = new System.Collections.ArrayList();
					for (int i = 0; i < sl.Count; i++)
					{
						list.Add(sl.GetByIndex(i));
					}
					return (PartialScreen[])list.ToArray (typeof(PartialScreen));
				}
			}
		}

		[Description("Collection of current PartialScreen instances (prototype plus clones)")]
		public PartialScreen[] MatchedScreens
		{
			get
			{
				// Ordered as the prototype first and then the Clones collection, not by screen
				// offset.
				List<PartialScreen> list = new List<PartialScreen>();
				PartialScreen prototype = GetPrototype();
				if (prototype.IsCreated)
					list.Add(prototype);
				foreach (PartialScreen clone in prototype.Clones)
				{
					if (clone.IsCreated)
						list.Add(clone);
				}

				return list.ToArray ();
			}
		}

		internal System.Collections.SortedList SortedPartialScreens
		{
			get
			{
				// Each instance can create its own list, but callers always use the prototype's,
				// so only that list holds entries.
				if (mSortedPartialScreens == null)
					mSortedPartialScreens = new System.Collections.SortedList ();
				return mSortedPartialScreens;
			}
		}

		#endregion

		#region Public Methods

        [MemberVisibility(MemberVisibilityLevel.Internal)]
		public void FireMoved ()
		{
			if (this.Moved != null)
				this.Moved (this, EventArgs.Empty);
		}

        public override int CompareTo(object partialScreenObj)
        {
            if(partialScreenObj == null)
                throw new ArgumentNullException("partialScreenObj");

            if(!(partialScreenObj is PartialScreen))
                throw new ArgumentException(String.Format("{0} is not of type {1}", partialScreenObj.GetType(), typeof(PartialScreen)));

            PartialScreen partialScreenToCompare = (PartialScreen)partialScreenObj;
            // Orders instances by CurrentOffset only; two instances at the same offset compare as
            // equal.
            if(this.CurrentOffset == partialScreenToCompare.CurrentOffset)
                return 0;

            if(this.CurrentOffset < partialScreenToCompare.CurrentOffset)
                return -1;

            return 1;
        }

        internal void SortPartialScreens()
        {
            // We need to always do this on the prototype instance's collection
            PartialScreen prototype = GetPrototype();
            System.Collections.SortedList sl = prototype.SortedPartialScreens;
            lock (sl.SyncRoot)
            {
                // Rebuilt from scratch out of the created prototype and clones. Example: offsets
                // 0, 480 and 160 give sorted indices 0, 1 and 2 for offsets 0, 160 and 480.
                // SortedList.Add throws on a duplicate key, so two created instances must not
                // share a CurrentOffset.
                sl.Clear();
                PartialScreen clonedPartialScreen = prototype;
                if (clonedPartialScreen.IsCreated)
                {
                    sl.Add(clonedPartialScreen.CurrentOffset, clonedPartialScreen);
                }
                foreach (PartialScreen clone in clonedPartialScreen.Clones)
                {
                    if (clone.IsCreated)
                        sl.Add(clone.CurrentOffset, clone);
                }
            }
        }

		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public override bool IsMatch(ITarget target)
		{
			// Special case: If no matching rules defined, this screen always matches
			if (MatchRules.Count == 0)
				return true;

			return base.IsMatch (target);
		}

        [MemberVisibility(MemberVisibilityLevel.Internal)]
		public override bool Attach(ITarget target)
		{
            if (target is WindowsProcess)
                return false;

			TextTarget textTarget = target as TextTarget;
			if (textTarget == null)
				throw new System.ArgumentException("Target is not a TextTarget");

			// A failed match leaves every instance untouched and returns false.
			bool match = IsMatch (target);
			if (match) 
			{ 
                PartialScreen partialScreen;
				/* If this PartialScreen has matching rules defined, 
				 * and the prototype instance has already attached to a native screen,
				 * then the prototype should clone itself, and the first clone should try to attach
				 */
				if (MatchRules.Count == 0)
					partialScreen = this;
				else if (NativeScreen == null)
					partialScreen = this;
				else if (mNext != null)
				{
					partialScreen = mNext;
					mNext = null;
				}
				else 
					partialScreen = CreateClone ();

				// Do attachment work on clone
				partialScreen.SetNativeScreen (((TextTarget)target).NativeScreen);
				// The offset is set before AttachControls so child Field controls, which read
				// CurrentOffset from a PartialScreen attached to their target, see this match's
				// position. OnCreated then re-sorts using this final offset.
				partialScreen.CurrentOffset = textTarget.Offset;
				partialScreen.AttachControls (target);
                partialScreen.OnCreated(EventArgs.Empty);
			}

			return match;
		}

        [MemberVisibility(MemberVisibilityLevel.Internal)]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override RaltaRix.Adapters.KeyContext GetKeyContext()
		{
			// The base key is replaced by an IndexKey holding this instance's sorted position, or
			// -1 if it is not in the list.
			RaltaRix.Adapters.KeyContext context = base.GetKeyContext();

			// Remove the default key that the base class constructed
			context.Pop();

			IndexKey k = new IndexKey();
			k.Value = GetIndex();
			context.Push(k);

			return context;
		}

		private int GetIndex()
		{
			// Finds the instance by reference with a linear scan of the prototype's offset-sorted
			// list.
			System.Collections.SortedList sl = GetPrototype().SortedPartialScreens;
			lock (sl.SyncRoot)
			{
				for (int i = 0; i < sl.Count; i++)
				{
					PartialScreen ps = (PartialScreen)sl.GetByIndex(i);
					if (ps == this)
						return i;
				}
			}

			return -1;
		}


		internal PartialScreen GetPrototype()
		{
			// All shared state goes through this, so the prototype and its clones read one list,
			// one index and one Clones collection.
			return CloneHelper.Prototype as PartialScreen;
		}

		#endregion


		#region Protected Methods

		protected virtual void OnPartialScreenCreated(PartialScreenCreatedEventArgs args)
		{
			this.FireEvent(PartialScreenCreatedEvent, args);
		}
		
		protected virtual IAsyncResult OnPartialScreenDestroyed(PartialScreenEventArgs args)
		{
			// Unlike PartialScreenCreated, this event is fired asynchronously, and the caller gets
			// the IAsyncResult back.
			return this.FireEventAsynchronously(PartialScreenDestroyedEvent, args);
		}

		[SuppressMessage("Microsoft.Usage", "CA2201:DoNotRaiseReservedExceptionTypes", Justification="Internal exception")]
		protected virtual PartialScreen CreateClone()
		{
			// The clone is registered with the broker and linked both ways: it is added to this
			// instance's Clones, and its Prototype is set to this instance.
			RaltaRix.Design.ComponentIdentity identity = RaltaRix.Design.ClonedInstanceSite.GetUniqueId (this);
			PartialScreen partialScreen = ClonedInstanceBroker.CloneInstance (identity) as PartialScreen;
			ClonedInstanceBroker.RegisterInstance (partialScreen);
			this.Clones.Add (partialScreen);
			partialScreen.Prototype = this;
			return partialScreen;
		}

		#endregion

		protected override void OnCreated(EventArgs args)
		{
			// The created state is set first so SortPartialScreens includes this instance.
			SetCreatedState ();

			if (!this.DesignMode || this.IsTesting())
			{
				// Assign a unique key to this partial screen, if needed.
				if (this.Key == null)
					this.Key = Guid.NewGuid().ToString();

                SortPartialScreens();

				// Handlers may replace the key. The event args setter rejects a null or blank key,
				// so the value copied back is non-empty unless the GUID was kept.
				PartialScreenCreatedEventArgs partialScreenCreatedArgs = new PartialScreenCreatedEventArgs(this.Key);
				this.OnPartialScreenCreated(partialScreenCreatedArgs);

				// Assign whatever key value was given to use by any event handlers
				this.Key = partialScreenCreatedArgs.Key;
			}

			// Base creation and the trace run in every mode, including design time outside
			// testing.
			base.OnCreated (args);

			RaltaRix.Diagnostics.Diagnostic.TraceInfo(RaltaRix.Diagnostics.TraceCategory.TEXT, this.Adapter, this, string.Format("PartialScreen created at offset {0}", this.CurrentOffset));
		}

        private void DetachClones()
        {
            PartialScreen prototype = GetPrototype();
            System.Collections.SortedList sl = prototype.SortedPartialScreens;
            lock (sl.SyncRoot)
            {
                PartialScreen clonedPartialScreen = prototype;
				var screensToDetach = new ArrayList();
                // Created clones are collected into a separate list first, so Clones is not being
                // enumerated while each Detach runs.
                foreach (PartialScreen clone in clonedPartialScreen.Clones)
                {
                    if (clone.IsCreated)
                    {
                        screensToDetach.Add(clone);
                    }
                }

				foreach (PartialScreen existingScreen in screensToDetach)
				{
					existingScreen.Detach ();
				}
            }
        }


		/// <summary>
		/// Lets IsTesting remember a failed service lookup, so a missing service is looked up only
		/// once.
		/// </summary>
		private bool mTestStatusServiceChecked;

		private bool IsTesting()
		{
			if (!mTestStatusServiceChecked)
			{
				mTestStatusService = this.Site.GetService<ITestStatusService>(false);
				mTestStatusServiceChecked = true;
			}

			if (mTestStatusService == null)
				return false;

			return (mTestStatusService.GetStatus() == TestStatus.Testing);
		}


		// 'Next item' functionality

		private PartialScreen mNext;

		[ContextlessAttribute(true)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
		public override void SetNextKey(string key)
		{
			// A prototype that has not yet been created just takes the key, because the next
			// Attach uses the prototype itself.
			if (CloneHelper.IsPrototype && !this.IsCreated)
			{
				this.Key = key;
				return;
			}

            // If there is a partial screen that has already been created and enqueued for use...
            if (mNext != null)
			{
				throw new Torrovio.Exceptions.BaseApplicationException("A partial screen has already been created and enqueued");
			}

            // Create a clone and queue it for use
            mNext = CreateClone();
            mNext.Key = key;
		}

        [MemberVisibility(MemberVisibilityLevel.Public)]
		[ContextlessAttribute(true)]
		public override bool IsKeyAssigned(string key)
		{
			// Checks whether the key is associated with this specific instance's unique identity,
			// not with the prototype's.
			RaltaRix.Design.ComponentIdentity identity = RaltaRix.Design.ClonedInstanceSite.GetUniqueId (this);
			return this.ControlKeyManager.IsKeyAssociatedWithControl(identity, key);
		}


		protected System.ComponentModel.IComponent GetCurrent()
		{
			System.ComponentModel.IComponent result = null;

			// With no clones yet, the prototype is current whatever CurrentIndex holds.
			if (CloneHelper.IsPrototype && Clones.Count == 0)
				result = this;
			else
			{
				PartialScreen prototype = GetPrototype();
				lock (prototype.SortedPartialScreens.SyncRoot)
				{
					// Example: a CurrentIndex of 2 becomes clone position 1, which is returned if
					// MatchedScreenCount is above 1. Note that this indexes the Clones collection,
					// not the offset-sorted list. An out-of-range index returns null.
					int index = this.CurrentIndex;
					if (index == 0)
						result = prototype;
					else
					{
						index--;
						if (prototype.MatchedScreenCount > index &&
							index > -1)
							result = prototype.Clones[index];
					}
				}
			}

			return result;
		}


        [MemberVisibility(MemberVisibilityLevel.Internal)]
		public override System.ComponentModel.IComponent GetKeyInstance(RaltaRix.Design.Key key)
		{
			// Only IndexKey passes its key object on; the other key types are resolved by name
			// alone.
			if (key is IndexKey)
				return GetKeyInstance(INDEX_KEY, key);
			if (key is CurrentKey)
				return GetKeyInstance(CURRENT_KEY, null);
			if (key is FirstKey)
				return GetKeyInstance(FIRST_KEY, null);
			if (key is LastKey)
				return GetKeyInstance(LAST_KEY, null);

			return base.GetKeyInstance (key);
		}

        [MemberVisibility(MemberVisibilityLevel.Internal)]
		public override System.ComponentModel.IComponent GetKeyInstance(string keyName, object key)
		{
			System.ComponentModel.IComponent result = null;
			PartialScreen prototype = GetPrototype();
			System.Collections.SortedList sl = prototype.SortedPartialScreens;

			lock (sl.SyncRoot)
			{
				switch (keyName)
				{
					case CURRENT_KEY:
                        // GetCurrent takes the same lock again, which a Monitor lock on the same
                        // thread allows.
                        result = GetCurrent();
						break;
					case INDEX_KEY:
						IndexKey indexKey = key as IndexKey;
						if (indexKey != null)
						{
							int index = indexKey.Value;
							// An index beyond the list returns null. So does a candidate whose Key
							// is null. A negative Value is not filtered, and SortedList.GetByIndex
							// throws for it.
							if (sl.Count > 0 && index < sl.Count)
							{
								PartialScreen psCandidate = (PartialScreen)sl.GetByIndex(index);
								if (psCandidate.Key != null)
									result = psCandidate;
							}
						}
						break;
					case FIRST_KEY:
						// First and Last are the lowest and highest screen offsets among instances
						// in the sorted list; they return null when the list is empty.
						if (sl.Count > 0)
							result = (PartialScreen)sl.GetByIndex(0);
						break;
					case LAST_KEY:
						if (sl.Count > 0)
							result = (PartialScreen)sl.GetByIndex(sl.Count - 1);
						break;
					default:
						result = base.GetKeyInstance(keyName, key);
						break;
				}
			}

			return result;
		}

        [MemberVisibility(MemberVisibilityLevel.Internal)]
		[ExtendedMetadata(true)]
		public override bool UseKeys
		{
			[System.Diagnostics.DebuggerStepThrough()]
			get
			{
				// Instances are always selected by key; the setter ignores assignments.
				return true;
			}
			set
			{
			}
		}

        /// <summary>
        /// Specifies whether to use keys or a query when selecting a control
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        [Browsable(false)]
        [ExtendedMetadata(true)]
        public override UseKeysOrQuery UseKeysOrQuery
        {
            get
            {
                // Key selection is always reported, and assignments are ignored, in line with
                // UseKeys.
                return UseKeysOrQuery.UseKeys;
            }
            set
            {
            }
        }

        #region Private Members - Instance Members

		private RaltaRix.Adapters.IControlKeyManager mControlKeyManager;
		private RaltaRix.Automation.IClonedInstanceBroker mClonedInstanceBroker;

		private ITestStatusService mTestStatusService;

        private int mCurrentIndex;

		/// <summary>
		/// Keyed by CurrentOffset. Only the prototype's list is populated, by SortPartialScreens.
		/// </summary>
		protected System.Collections.SortedList mSortedPartialScreens;

		#endregion

		#region Private Constants

		/// <summary>
		/// These names match the ProvidesKey and ProvidesSmartKey names declared on the class, and
		/// the GetKeyInstance switch uses them.
		/// </summary>
		public const string FIRST_KEY = "First";
		public const string LAST_KEY = "Last";
		public const string CURRENT_KEY = "Current";
		public const string INDEX_KEY = "Index";

		#endregion

	}

	/// <summary>
	/// Lets PartialScreenCreated handlers replace the new instance's key. The constructor stores
	/// its argument unchecked, while the setter rejects null or blank values.
	/// </summary>
	public class PartialScreenCreatedEventArgs : EventArgs
	{
		private string mKey;

		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification="OK to throw ArgumentNullException")]
		public string Key
		{
			get
			{
				return mKey;
			}
			set
			{
				if (value == null)
					throw new System.ArgumentNullException("Key", "Key cannot be null.");

				if (value.Trim() == "")
					throw new System.ArgumentException("Key", "Key cannot be an empty string.");

				mKey = value;
			}
		}

		public PartialScreenCreatedEventArgs(string key)
		{
			mKey = key;
		}
	}

	/// <summary>
	/// Read-only key payload for PartialScreenDestroyed handlers.
	/// </summary>
	public class PartialScreenEventArgs : System.EventArgs
	{
		private readonly string mKey;

		public string Key
		{
			get
			{
				return mKey;
			}
		}

		public PartialScreenEventArgs(string key)
		{
			mKey = key;
		}
	}
}
