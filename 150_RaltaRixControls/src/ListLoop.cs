/*
 * Implements a loop block that walks an IEnumerable supplied on its List input. It raises
 * ItemYielded for each element, then Completed, or LoopBroken if Break was called.
 * CreateDataFittings defines the ports and resolves the TypedItem property, so it must run before
 * DoCustomWork, which uses that property's name as an output key. During iteration, a copy of the
 * output values is stored per execution key in mValuesFromKey, and GetDataValue later returns the
 * copy that matches a caller's key. The loop also keeps an optional type cast for TypedItem and
 * re-resolves TypedItem's type when its assembly is reloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.Automation.Links;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using ComponentSite = RaltaRix.Design.ComponentSite;

namespace RaltaRix.Controls
{
	/// <summary>
	/// Loop that iterates over a list.
	/// </summary>
	[ConnectionBlockAttribute("RaltaRix.Controls.Design.ConnectionBlocks.ListLoopBlock", "RaltaRix.Controls.Design")]
	public class ListLoop : ConnectableLoop
	{
		/// <summary>
		/// Exposes the dynamic member TypedItem as a constant for reference purposes
		/// </summary>
		public readonly string TYPED_ITEM = "TypedItem";

		private System.Collections.IEnumerable mList;
		/// <summary>
		/// Last item yielded, shared across runs; Item and GetPropertyValue for TypedItem read it
		/// directly.
		/// </summary>
		private object mItem;
		/// <summary>
		/// Set by Break, reset at the start of each DoCustomWork, and checked before each item and
		/// again after the loop.
		/// </summary>
		private bool mBreak;
		private DataFitting mItemFitting;
		/// <summary>
		/// Found or created in CreateDataFittings; DoCustomWork reads its Name as the output key.
		/// </summary>
		private PropertyInfo mItemPropInfo;
		/// <summary>
		/// Once SetYieldedContextIds provides a collection, it replaces the base context ids for
		/// the ItemYielded output.
		/// </summary>
		private ICollection<ComponentIdentity> mYieldedContextIds;		
		/// <summary>
		/// Kept so the AssemblyChanged handler can be detached in Dispose.
		/// </summary>
		private IAssemblyChangedService mAssemblyChangedService;		


		/// <summary>
		/// Releases resources
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (mItemFitting != null)
				{
					mItemFitting.Dispose();
					mItemFitting = null;
				}

				if(mAssemblyChangedService != null)
				{
					// Detaching removes the service's reference to this loop, so a disposed loop
					// no longer reacts to assembly reloads.
					mAssemblyChangedService.AssemblyChanged -= mAssemblyChangedService_AssemblyChanged;
					mAssemblyChangedService = null;
				}

				mItemPropInfo = null;
			}

			base.Dispose(disposing);
		}

		#region Methods & Events

		/// <summary>
		/// Occurs when Break() is called on an item during the loop.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public event ExecutionEventHandler LoopBroken;

		/// <summary>
		/// Occurs when an item is yielded for looping
		/// </summary>
		[ProvideCustomKeysEvent(true)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public event ExecutionEventHandler ItemYielded;

		/// <summary>
		/// Occurs when loop is completed.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public event ExecutionEventHandler Completed;

		#endregion

		#region Properties

		/// <summary>
		/// Sets the List.
		/// </summary>
		[SingleInput]
		[Browsable(false)]
		public System.Collections.IEnumerable List
		{
			set { mList = value; }
		}

		/// <summary>
		/// The iterated item.
		/// </summary>
		[Browsable(false)]
		public object Item
		{
			get { return mItem; }
		}

		/// <summary>
		/// If break was called during loop process.
		/// </summary>
		[Browsable(false)]
		public bool Broken
		{
			get { return mBreak; }
		}
	
		/// <summary>
		/// The item's type cast.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public string ItemCastTypeName { get; set; }

		#endregion

		/// <summary>
		/// Service provider can be used to extend component object model.
		/// </summary>
		/// <param name="serviceProvider">An instance of ISite.</param>
		/// <param name="initialCreate">True if this is initial creation. False if this is for compiling.</param>
		protected override void Initialize(IServiceProvider serviceProvider, bool initialCreate)
		{
			base.Initialize(serviceProvider, initialCreate);


            // The service may be absent; the null check below then skips the subscription.
            mAssemblyChangedService =
                    serviceProvider.GetService<IAssemblyChangedService>(false);

            if (mAssemblyChangedService != null)
            {
                mAssemblyChangedService.AssemblyChanged += mAssemblyChangedService_AssemblyChanged;		
            }
		}


		/// <summary>
		/// Specifies an alternate parent ComponentIdentity for an entity that is not
		/// part of the current object model.
		/// </summary>
		public override ICollection<ComponentIdentity> GetKeyContextIds(MemberInfo outputMember)
		{
			// Only the ItemYielded output uses the custom ids, and only after a non-null
			// collection has been set; every other member falls back to the base.
			if(outputMember != null && outputMember.Name == "ItemYielded" && mYieldedContextIds != null)
			{
				return mYieldedContextIds;
			}
			else
			{
				return base.GetKeyContextIds(outputMember);
			}
		}

		/// <summary>
		/// Casts the specified member to the specified type.
		/// </summary>
		/// <param name="memberName">Member name to be casted.</param>
		/// <param name="newType">Type to be casted to.</param>
		public override void ApplyTypeCast(string memberName, Type newType)
		{
			if (String.IsNullOrEmpty(memberName))
			{
				throw new ArgumentNullException("memberName");
			}
            // Only TypedItem can be cast, and other names are ignored without error. The cast is
            // stored as an assembly-qualified name, not as a Type.
            if (memberName != TYPED_ITEM) return;         
		    ItemCastTypeName = newType.AssemblyQualifiedName;
		}


		/// <summary>
		/// Removes the cast from the specified member.
		/// </summary>
		/// <param name="memberName">Name of the member to have the cast removed from.</param>
		public override void RemoveTypeCast(string memberName)
		{
			if (String.IsNullOrEmpty(memberName))
			{
				throw new ArgumentNullException("memberName");
			}
	
            if (memberName != TYPED_ITEM) return;
            ItemCastTypeName = null;
		}


		/// <summary>
		/// Returns the type cast for the specified member.
		/// </summary>
		/// <param name="memberName">Member name to get the cast for.</param>
		/// <returns>Type cast for member, or null if no type is cast.</returns>
		public override string GetCastTypeName(string memberName)
		{
			if (String.IsNullOrEmpty(memberName))
			{
				throw new ArgumentNullException("memberName");
			}

            // Members other than TypedItem never carry a cast, so they get null.
            if (memberName != TYPED_ITEM) return null;
			return ItemCastTypeName;
		}
		
		/// <summary>
		/// Performs the inner work of the loop.
		/// </summary>
		/// <param name="inputValueHash">Hashtable of DataFittings and values.</param>
		/// <param name="outputValueHash">Hashtable of DataFittings and values.</param>
		/// <param name="e">Execution args.</param>
		protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
		{
			// Records whether LoopBroken was already raised inside the loop, so it is not raised a
			// second time after it.
			bool breakFired = false;
			// Resetting here keeps a Break from an earlier run from ending this run at once.
			mBreak = false;

			// The list is read from the input hash under "List", not from mList. A null or
			// non-enumerable value only logs a warning and returns, so no end event fires.
			var inputList = inputValueHash["List"] as IEnumerable;
			if (inputList == null)
			{
				Diagnostic.TraceWarning(TraceCategory.AUTOMATION, Automator, ConnectableHost.GetBaseInstance(this, e),
										DisplayName + ": Cannot execute because List is null.");
				return;
			}

			IClonedInstanceBroker broker = null;
			foreach (object item in inputList)
			{
				// A stop request ends the run immediately, and neither Completed nor LoopBroken is
				// raised.
				if (StopNow()) return;
				// The flag is checked before the next item is handled, so the item being processed
				// when Break was called still finishes, and LoopBroken is raised with the outer
				// args e.
				if (mBreak)
				{
					EventsHelper.Fire(LoopBroken, this, e);
					breakFired = true;
					break;
				}

				// update our output link with our new value
				outputValueHash[mItemPropInfo.Name] = item;
			
				//Create a new ArgContainer to prevent 
				//our ExecutionEventArgs object from being shared.
				//Otherwise, it can be overwritten by nested loops.
				ExecutionEventArgs newArgs = new ExecutionEventArgs(e.KeyContainer.Clone(), e.LocalStack, e);
				var executionTracker = Site.GetService<IExecutionTracker>(true);
				// Register and unregister bracket each item through try/finally, so the tracker is
				// cleared even if a handler throws.
				executionTracker.RegisterArgs(newArgs);
				try
				{
					object key;

					// For a clone collection, each item is registered with the broker and gets its
					// own key, which is set into the new args. Otherwise mCloneContextId is reset,
					// and every item in the run looks up the same context id in the same outer
					// args.
					if (inputList is RaltaRix.Design.CloneCollection)
					{
						
						// The broker is looked up once per run and only for clone collections; if
						// it is missing, the run throws.
						if (broker == null)
						{
							broker = Site.GetService(typeof(IClonedInstanceBroker)) as IClonedInstanceBroker;
							if (broker == null) throw new ServiceNotAvailableException(typeof(IClonedInstanceBroker));
						}

						broker.RegisterInstance(item as IComponent);
						key = broker.GetKey(item as IComponent);

						// Shared state: GetDataValue uses this id to find keys, so it always
						// reflects the last item processed.
						mCloneContextId =
							RaltaRix.Design.ExtendedProperty.GetUniqueId(item as IComponent);

						// The broker's key must be a Guid here, because it is unboxed directly.
						newArgs.KeyContainer.SetKeyForContextId((Guid)key);
					}
					else
					{
						mCloneContextId = ComponentIdentity.Empty;
						key = e.KeyContainer.GetKeyForContextId(CloneContextId);
					}

					// A copy of outputValueHash is stored per key, so later items cannot change
					// the values GetDataValue returns for this key. When items share a key, each
					// copy replaces the previous one.
					mValuesFromKey[key] = outputValueHash.Clone();

					// update property
					mItem = item;

					// non standard propertyLink need manual push to update output value– to fire external events 
					foreach (BaseLink l in OutputLinks)
					{
						PropertyLink pl = l as PropertyLink;
						// Only links whose source is TypedItem are pushed, and they get the
						// per-item args so that downstream work sees this iteration's key.
						if (pl?.SourceMember?.Name == "TypedItem")
						{
							pl.PushValue(item, newArgs);
						}
					}

					CacheOutputValues(outputValueHash);

					// ItemYielded receives the per-item args, while LoopBroken and Completed below
					// receive the outer args e.
					EventsHelper.Fire(ItemYielded, this, newArgs);					
				}
				finally
				{
					executionTracker.UnregisterArgs(newArgs);
				}
			}

			// A stop that arrives after the last item suppresses both end events.
			if (StopNow()) return;
			// Break during the last item ends the loop normally and is caught here. For [a, b, c]
			// with Break called while b is handled, the check at the top of the next pass raises
			// LoopBroken, c is never yielded, and breakFired prevents a second event.
			if (mBreak)
			{
				if (!breakFired)
				{
					EventsHelper.Fire(LoopBroken, this, e);
				}
			}
			else
			{
				EventsHelper.Fire(Completed, this, e);
			}
		}


		/// <summary>
		/// Creates DataFittings.
		/// </summary>
		protected override void CreateDataFittings()
		{
			//Build loop fittings
			PropertyInfo propInfo = typeof(ListLoop).GetProperty("List");
			// Fittings are added in a fixed order: List, ItemYielded, TypedItem, Break, Completed.
			DataFitting listFitting = new DataFitting(UniqueId, propInfo, Site);
			listFitting.SuppressDebugEvaluation = true;
			BodyFittings.Add(listFitting);

			EventInfo yieldInfo = typeof(ListLoop).GetEvent("ItemYielded");
			ExecutionFitting yieldFitting = new ExecutionFitting("ItemYielded", null, null, UniqueId, yieldInfo, Site);
			BodyFittings.Add(yieldFitting);

			// An existing TypedItem dynamic property is reused; otherwise a read-only object
			// property is added, so repeated calls do not duplicate it.
			mItemPropInfo = RaltaRix.Reflection.Reflector.GetDynamicProperty(TYPED_ITEM, this);
			if (mItemPropInfo == null)
			{
				mItemPropInfo = DynamicMembers.AddProperty(TYPED_ITEM, typeof(object), canRead: true, canWrite: false);
			}

			// The item fitting is tied to InstanceUniqueId, while the other fittings use UniqueId.
			mItemFitting = new DataFitting(InstanceUniqueId, mItemPropInfo, "Item", Site);
			BodyFittings.Add(mItemFitting);


			EventInfo breakEventInfo = typeof(ListLoop).GetEvent("LoopBroken");
			// ListLoop itself returns null here; LegacyListLoop returns its (object,
			// ExecutionEventArgs) Break method instead.
			MethodInfo methodInfo = GetBreakPortInputInfo();
			ExecutionFitting breakFitting = new ExecutionFitting("Break", UniqueId, methodInfo, UniqueId, breakEventInfo, Site);
			BodyFittings.Add(breakFitting);

			EventInfo completeInfo = typeof(ListLoop).GetEvent("Completed");
			ExecutionFitting completeFitting = new ExecutionFitting("Completed", ComponentIdentity.Empty, null, UniqueId, completeInfo, Site);
			BodyFittings.Add(completeFitting);
		}



		/// <summary>
		/// Gets the loop value for the specific output member and execution args.
		/// </summary>
		/// <param name="outputName">Output member name.</param>
		/// <param name="executionArgs">Execution args.</param>
		public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs)
		{
			// The key comes from the caller's args for the context id left by the latest
			// iteration, so each execution reads the snapshot stored under its own key.
			object key = executionArgs.KeyContainer.GetKeyForContextId(mCloneContextId);
			Hashtable atomTable = mValuesFromKey[key] as Hashtable;
			// A null or non-Hashtable entry gives null, for example when no item has yet been
			// stored for this key.
			if (atomTable == null) return null;

			if (atomTable.ContainsKey(outputName))
			{
				return atomTable[outputName];
			}

			// Names missing from the snapshot fall back to a public ListLoop property read from
			// the live instance, such as "Item" or "Broken"; unknown names give null.
			PropertyInfo pInfo = typeof(ListLoop).GetProperty(outputName);
			if (pInfo == null) return null;
			return pInfo.GetValue(this, null);
		}


        /// <summary>
        /// Gets the current value of the specified output for the given execution args.
        /// </summary>
        /// <param name="outputName">Output name</param>
        /// <param name="executionArgs">Current execution args.</param>
        /// <param name="watchEvaluation">used to evaluate determine whether values are cached or not</param>
        public override object GetDataValue(string outputName, ExecutionEventArgs executionArgs, bool watchEvaluation)
        {
            // watchEvaluation is ignored, so both overloads return the same value.
            return GetDataValue(outputName, executionArgs);
        }

		/// <summary>
		/// Specify custom ContextIds for Item_Yielded event.
		/// </summary>
		/// <param name="contextIds">ContextIds to use for YIelding event.</param>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		public void SetYieldedContextIds(ICollection<ComponentIdentity> contextIds)
		{
			// Stored by reference; GetKeyContextIds returns this same collection for ItemYielded.
			mYieldedContextIds = contextIds;
		}

		#region Break

		/// <summary>
		/// Signals the loop to break on the next iteration.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Customer)]
		public override void Break()
		{
			// Only sets the flag; DoCustomWork acts on it before the next item or after the last
			// one.
			mBreak = true;
		}

		/// <summary>
		/// Meant to be overloaded by any subclasses to provide info for break port.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		protected virtual MethodInfo GetBreakPortInputInfo()
		{
			return null;
		}

		#endregion

		#region IDynamicPropertyProvider Support

		/// <summary>
		/// Gets the current value of the specified property.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <param name="source">Requesting source.</param>
		public override object GetPropertyValue(string propertyName, string source)
		{
			// TypedItem returns the live last item, not a per-key snapshot as GetDataValue does.
			if(propertyName == TYPED_ITEM)
			{
				return mItem;
			}

            return base.GetPropertyValue(propertyName, source);
        }

		#endregion

		#region Private Methods

		private void mAssemblyChangedService_AssemblyChanged(object sender, AssemblyChangedEventArgs args)
		{
			DynamicPropertyInfo propInfo = DynamicMembers.GetProperty(TYPED_ITEM);
			// Reacts only when TypedItem's current type came from the assembly being replaced; the
			// type is then resolved again by its full name.
			if (propInfo != null && propInfo.PropertyType != null && propInfo.PropertyType.Assembly == args.OldAssembly.Assembly)
			{
				// If the service or the type cannot be found, runtimeType is null and is passed to
				// ChangePropertyType as it is.
				var runtimeType = Site?.GetService<System.ComponentModel.Design.ITypeResolutionService>(true)?.GetType(propInfo.PropertyType.FullName);
				propInfo.ChangePropertyType(runtimeType);
			}
		}

		#endregion
	}
}
