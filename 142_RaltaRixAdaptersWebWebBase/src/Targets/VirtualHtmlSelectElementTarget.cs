/*
 * Wraps one native virtual HTML select element, picked out in Initialize, and exposes selecting,
 * removing, finding and listing its options. Every native call goes through NativeSelectElement
 * with the shared mObjectId passed by ref, so Initialize must run first, and any call after
 * Dispose throws ObjectDisposedException. Lookups by text or value first try the native
 * GetItemByText/GetItemByValue. If these return nothing, or the native side lacks the method, the
 * code scans the Options collection instead, and the found option's Index then drives the
 * index-based select or remove. The protected getters move themselves onto the UI thread through
 * SynchronizeInvoke using delegates cached in fields. SelectedIndexChanged hooks the native event
 * once, on the first handler, and unhooks it after the last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;

using RaltaRix.Virtual.Web.Interfaces;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using Torrovio.Remoting;
using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// Provides access to a select element on which multiple item selections can be made.  Select
    /// lists display the list of options in a drop down list.
    /// </summary>
    [ToolboxItem(false)] // This Target will not show up in the Add/Remove toolbox
    [
    Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlSelectElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design"),
    ToolboxBitmap(typeof(Select), "DropDownList.bmp")
    ]
    
    
    public class VirtualHtmlSelectElementTarget : VirtualHtmlElementTarget, IHtmlSelectElementTarget
    {
        //=======================================================================
        // Fields
        //=======================================================================
        #region Private Fields
        /// <summary>
        /// Holds the Native Select Element object that this Virtual obj wraps.
        /// </summary>
        private IVirtualHtmlSelectElement mNativeSelectElement;

        /// <summary>
        /// Delegate used for calling into the UIThread
        /// </summary>
        private GetOptionsDelegate mGetOptionsDelegate;

        /// <summary>
        /// Delegate used for calling into the UIThread
        /// </summary>
        private GetItemByTextDelegate mGetItemByTextDelegate;

        /// <summary>
        /// Delegate used for calling into the UIThread
        /// </summary>
        private GetItemByValueDelegate mGetItemByValueDelegate;

        /// <summary>
        /// Delegate used for calling into the UIThread
        /// </summary>
        private GetItemByIndexDelegate mGetItemByIndexDelegate;

        /// <summary>
        /// Delegate used for calling into the UIThread
        /// </summary>
        private GetLengthDelegate mGetLengthDelegate;

        #endregion

        /// <summary>
        /// Gets the name of the virtual class this target wraps.
        /// </summary>
        public override string VirtualClassName => "HTMLSelectElement";


		//=======================================================================
		// Interface Implementations
		//=======================================================================
		#region Interface Implementations

		protected static readonly object UpdatedEvent = new object(); 
		/// <summary>
		/// Event keys are plain object instances; only their identity matters, as keys into the
		/// handler store used by AddEventHandler, RemoveEventHandler and FireEvent.
		/// </summary>
		protected static readonly object SelectedIndexChangedEvent = new object(); 

		public event EventHandler Updated
		{
			// Handlers are only stored under UpdatedEvent; unlike SelectedIndexChanged, no native
			// event is hooked here.
			add { AddEventHandler( UpdatedEvent, value ); }
			remove { RemoveEventHandler( UpdatedEvent, value ); }
		}

		public event EventHandler SelectedIndexChanged
		{
			add
			{
				// The handler is stored first. The native event is hooked only when
				// SubscribedEvents does not yet hold the key, so many managed handlers still share
				// one native subscription and each native change fires once.
				AddEventHandler( SelectedIndexChangedEvent, value ); 
				if ( !SubscribedEvents.Contains( SelectedIndexChangedEvent ) )
				{
					// The native callback SelectedIndexChangedEventHandler forwards every native
					// change to the stored managed handlers.
					NativeSelectElement.SelectedIndexChanged += new VirtualEventDelegate(SelectedIndexChangedEventHandler);
					SubscribedEvents.Add( SelectedIndexChangedEvent );
				}
			}
			remove
			{
				RemoveEventHandler( SelectedIndexChangedEvent, value );
				// Unhooks the native event only when no managed handler remains and the native
				// side was actually hooked. A fresh delegate instance can remove the earlier one
				// because delegates compare equal by target and method.
				if ( !IsEventHandlerRegister( SelectedIndexChangedEvent ) && SubscribedEvents.Contains( SelectedIndexChangedEvent ) )
				{
					NativeSelectElement.SelectedIndexChanged -= new VirtualEventDelegate(SelectedIndexChangedEventHandler);
					SubscribedEvents.Remove( SelectedIndexChangedEvent );
				}
			}
		}
		#endregion

				
		//=======================================================================
		// Methods
		//=======================================================================
		#region Private Methods

		bool SelectedIndexChangedEventHandler()
		{
			// Raises all handlers stored under SelectedIndexChangedEvent with EventArgs.Empty; the
			// false return satisfies the bool result that VirtualEventDelegate requires.
			FireEvent( SelectedIndexChangedEvent, EventArgs.Empty );
			return false;
		}

		#endregion // Private Methods

		#region Protected Methods

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				// The native reference is cleared and the base disposed under the same SyncRoot
				// lock. After this, NativeSelectElement throws ObjectDisposedException rather than
				// returning the null field.
				lock ( SyncRoot )
				{
					mNativeSelectElement = null;
					base.Dispose( disposing );
				}
			}
			else
				base.Dispose( disposing );
		}

		#endregion // Protected Methods


		#region Public Methods

		/// <summary>
		/// Removes an option from the control.
		/// </summary>
		/// <param name="index">The index of the option to remove.</param>
		public void RemoveOptionByIndex(int index)
		{
			// Bounds are checked against the live native length. With 3 options, indexes 0 to 2
			// pass, while -1 or 3 throw IndexOutOfRangeException before any native removal.
			if (index < 0 || index >= NativeSelectElement.GetLength(ref mObjectId))
				throw new IndexOutOfRangeException();

			NativeSelectElement.Remove(ref mObjectId, index);
		}

		/// <summary>
		/// Removes an option from the control.
		/// </summary>
		/// <param name="value">The value of the option to remove.</param>
		/// <remarks>Find(by a particular attribute) methods are provided to retrieve an option when there is 
		/// only a value, and the option is needed. It will search for the option by iterating the Options collection.</remarks>
		public void RemoveOptionByValue(string value)
		{
			bool methodNotFound;
			// Tries the native lookup first; methodNotFound only says the native side lacks
			// GetItemByValue, and it is merely traced.
			IHtmlOptionElementTarget option = GetItemByValue(value, out methodNotFound);
			// BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance
			if (methodNotFound)
				Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, "RemoveOptionByValue : BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance.");

			// A null here means either no match or a missing native method; both fall back to the
			// linear scan of Options.
			if (option == null)
				option = FindOptionByValue(value);

			// Removal goes by the option's Index, so the bounds check in RemoveOptionByIndex
			// applies here too.
			RemoveOption(option);
		}
		
		/// <summary>
		/// Removes an option from the control.
		/// </summary>
		/// <param name="text">The text of the option to remove.</param>
		/// <remarks>Find(by a particular attribute) methods are provided to retrieve an option when there is 
		/// only a text, and the option is needed. It will search for the option by iterating the Options collection.</remarks>
		public void RemoveOptionByText(string text)
		{
			bool methodNotFound;
			// Same native-first lookup as RemoveOptionByValue, keyed on the option's text.
			IHtmlOptionElementTarget option = GetItemByText(text, out methodNotFound);
			// BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance
			if (methodNotFound)
				Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, "RemoveOptionByText : BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance.");

			// Falls back to scanning Options for an exact text match.
			if (option == null)
				option = FindOptionByText(text);

			RemoveOption(option);
		}
		
		/// <summary>
		/// Removes an option from the control.
		/// </summary>
		/// <param name="option">The option to remove.</param>
		public void RemoveOption(IHtmlOptionElementTarget option)
		{
			// delagate to RemoveOptionByIndex which will do everything required to remove the desired option
			RemoveOptionByIndex(option.Index);
		}
	


		/// <summary>
		/// Selects an option in the control.
		/// </summary>
		/// <param name="index">The index of the option to select.</param>
		/// <param name="raiseEvent">Pass true to raise the JScript onChange event.</param>
		/// <returns>
		/// True on success, false if index was out of range of available options.
		/// </returns>
		/// 
		public bool SelectOptionByIndex(int index, bool raiseEvent)
		{
			// Out-of-range indexes are reported by returning false, whereas RemoveOptionByIndex
			// throws. With 0 options every index returns false.
			if (index >= 0 && index < NativeSelectElement.GetLength(ref mObjectId))
			{
				// Setting selectedIndex natively does not by itself raise change, so
				// RaiseEvent(HtmlEvent.change) simulates onChange only when raiseEvent is true,
				// and only after the index is set.
				NativeSelectElement.SetSelectedIndex(ref mObjectId, index);
				
				if (raiseEvent)
					RaiseEvent(HtmlEvent.change);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Selects an option in the control.
		/// </summary>
		/// <param name="value">The value matching the option to select.</param>
		/// <param name="raiseEvent">Pass true to raise the JScript onChange event when the selected index is changed.</param>
		/// <returns>True on success, false if value could not be found in any option in the list.</returns>
		/// <remarks>Find(by a particular attribute) methods are provided to retrieve an option when there is 
		/// only a value, and the option is needed. It will search for the option by iterating the Options collection.</remarks>
		public bool SelectOptionByValue(string value, bool raiseEvent) 
		{
			bool methodNotFound;
			// The native lookup is tried first; a missing native method is only traced, then
			// handled by the fallback below.
			IHtmlOptionElementTarget option = GetItemByValue(value, out methodNotFound);
			// BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance
			if (methodNotFound)
				Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, "SelectOptionByValue : BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance.");

			// Linear scan fallback used when the native lookup returns null for any reason.
			if (option == null)
				option = FindOptionByValue(value);

			// A null option after both lookups means no option carries this value, which is
			// reported as false without touching the selection.
			if (option == null)
				return false;

			// Delegates to the index overload, which re-checks the index against the current
			// native length before selecting.
			return SelectOptionByIndex(option.Index, raiseEvent);		
		}

		/// <summary>
		/// Selects an option in the control.
		/// </summary>
		/// <param name="text">The text matching the option to select.</param>
		/// <param name="raiseEvent">Pass true to raise the JScript onChange event when the selected index is changed.</param>
		/// <returns>True on success, false if text could not be found in any option in the list.</returns>
		/// <remarks>Find(by a particular attribute) methods are provided to retrieve an option when there is 
		/// only a text, and the option is needed. It will search for the option by iterating the Options collection.</remarks>
		public bool SelectOptionByText(string text, bool raiseEvent)
		{
			bool methodNotFound;
			// Same lookup chain as SelectOptionByValue, matched on text instead of value.
			IHtmlOptionElementTarget option = GetItemByText(text, out methodNotFound);
			// BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance
			if (methodNotFound)
				Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, "SelectOptionByText : BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance.");

			if (option == null)
				option = FindOptionByText(text);

			// Reports false when neither the native lookup nor the scan finds the text.
			if (option == null)
				return false;

			return SelectOptionByIndex(option.Index, raiseEvent);		
		}


		/// <summary>
		/// Sets the selected option given the ordinal index of the option.
		/// </summary>
		/// <param name="index">ordinal index of option (0=first)</param>
		public virtual bool SelectOptionByIndex(int index)
		{
			#region RaltaRix Virtual Modifications

			// These one-argument overloads always pass raiseEvent true, so they select and then
			// raise change.
			return SelectOptionByIndex(index, true);

			#endregion
		}

		/// <summary>
		/// Sets the selected option given the value attribute of the option. This method provides
		/// a performant approach to selecting an option when the value is known. This negates having
		/// to enumerate each option in the options collection searching for a particular value.
		/// </summary>
		/// <param name="value">value attribute of option</param>
		public virtual bool SelectOptionByValue(string value)
		{
			#region RaltaRix Virtual Modifications

			// Calls the two-argument overload with change raised, so selection and event behave as
			// in SelectOptionByIndex.
			return SelectOptionByValue(value, true);

			#endregion
		}

		/// <summary>
		/// Sets the selected option given the text attribute of the option. This method provides
		/// a performant approach to selecting an option when the text is known. This negates having
		/// to enumerate each option in the options collection searching for a particular value.
		/// </summary>
		/// <param name="text">text attribute of option</param>
		//---------------------------------------------------
		// CCM1.1.0.9
		// For consistency with the rest of ATTIE's API that
		// includes _with_events_ methods, this method simply
		// calls SelectOptionByText with the raiseEvents flag
		// set to true.
		//
		// It is believed that the current behavior of 
		// raising each event, one at a time in sequence, for
		// drop-down menus does not provide the unique control'd
		// nature that other control functions provide. That is,
		// each selection of an item in the drop-down fires more 
		// than one event. With the way in which the framework:control(
		// method works, this cascade of events has the ability
		// to match the response of several rules as it passes 
		// through the automation state engine.
		// If the control is wanting/expecting an event by chance
		// the unique control is violated. This change provdes 
		// for a consistency with how users expect each event to
		// perform. ]Beginning with the framework:control method that
		// controls for the execution of a single control event.
		//
		public virtual bool SelectOptionByText(string text)
		{
			#region RaltaRix Virtual Modifications

			// Calls the two-argument overload with change raised; the native-first lookup and scan
			// fallback are the same.
			return SelectOptionByText(text, true);

			#endregion
		}
	

		
		/// <summary>SelectItemByValueWithEvents</summary>
		/// <remarks>This method will only ever imitate the keyboard events
		///          spcified in the incoming HtmlEvent2List arguments. This 
		///			 approach has been taken because trying to reconcile how
		///			 to register an onChange event (as in the case of 
		///			 SelectedOptionByValue) and a highlighting event (as is 
		///			 the case with just programmatically setting the selectedIndex)
		///			 is a non-deterministic process and can cause unexpected
		///			 events counts to be incremented in a running script.</remarks>
		public void SelectItemByValueWithEvents(string value, HtmlEvent2List eventsBefore, HtmlEvent2List eventsAfter)
		{			
			bool methodNotFound;
			// GetItemByValue returns the concrete option type. The fallback returns the interface,
			// so it is cast with as, and a match of another type counts as not found.
			VirtualHtmlOptionElementTarget itemByValue = GetItemByValue(value, out methodNotFound);
			// BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance
			if (methodNotFound)
				Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, "SelectItemByValueWithEvents : BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance.");

			if (itemByValue == null)
				itemByValue = FindOptionByValue(value) as VirtualHtmlOptionElementTarget;

			if (itemByValue == null)
			{
				// Not finding the value is traced as an error and the method returns quietly,
				// unlike RemoveOption, which goes on to use the option.
				Diagnostic.TraceError(TraceCategory.AUTOMATION, "SelectItemByValueWithEvents : Unable to find option with Value: " + value + ".");
				return;
			}

			// Reuses the option's Index so that the event lists are replayed by
			// SelectItemByIndexWithEvents.
			SelectItemByIndexWithEvents(itemByValue.Index, eventsBefore, eventsAfter);
		}
		



		/// <summary>SelectItemByTextWithEvents</summary>
		/// <remarks>This method will only ever imitate the keyboard events
		///          spcified in the incoming HtmlEvent2List arguments. This 
		///			 approach has been taken because trying to reconcile how
		///			 to register an onChange event (as in the case of 
		///			 SelectedOptionByValue) and a highlighting event (as is 
		///			 the case with just programmatically setting the selectedIndex)
		///			 is a non-deterministic process and can cause unexpected
		///			 events counts to be incremented in a running script.</remarks>
		public void SelectItemByTextWithEvents(string text, HtmlEvent2List eventsBefore, HtmlEvent2List eventsAfter)
		{
			bool methodNotFound;
			// Same native-first lookup, keyed on the option's text, with the same as-cast on the
			// fallback result.
			VirtualHtmlOptionElementTarget itemByText = GetItemByText(text, out methodNotFound);
			// BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance
			if (methodNotFound)
				Diagnostic.TraceVerbose(TraceCategory.AUTOMATION, "SelectItemByTextWithEvents : BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance.");

			if (itemByText == null)
				itemByText = FindOptionByText(text) as VirtualHtmlOptionElementTarget;

			if (itemByText == null)
			{
				// A missing text is traced as an error and nothing is selected; no exception
				// reaches the caller.
				Diagnostic.TraceError(TraceCategory.AUTOMATION, "SelectItemByTextWithEvents : Unable to find option with Text: " + text + ".");
				return;
			}

			SelectItemByIndexWithEvents(itemByText.Index, eventsBefore, eventsAfter);
		}



		/// <summary>SelectItemByIndexWithEvents</summary>
		/// <remarks>This method will only ever imitate the keyboard events
		///          spcified in the incoming HtmlEvent2List arguments. This 
		///			 approach has been taken because trying to reconcile how
		///			 to register an onChange event (as in the case of 
		///			 SelectedOptionByIndex) and a highlighting event (as is 
		///			 the case with just programmatically setting the selectedIndex)
		///			 is a non-deterministic process and can cause unexpected
		///			 events counts to be incremented in a running script.</remarks>
		public void SelectItemByIndexWithEvents(int index, HtmlEvent2List eventsBefore, HtmlEvent2List eventsAfter)
		{
			// Writes selectedIndex as an integer property on the native side, passing eventsBefore
			// and eventsAfter as formatted strings to be fired around the assignment. No bounds
			// check is made here, and both lists must be non-null because ToFormattedString is
			// called on each.
			NativeSelectElement.SetIntegerPropertyWithEvents(ref mObjectId, "selectedIndex", index, eventsBefore.ToFormattedString(), eventsAfter.ToFormattedString());
		}

		/// <summary>
		/// Returns the first Option in the Options collection, found by iterating the collection.
		/// Useful when perfoming ByOrdinal actions on child controls, this provides an alternative
		/// to finding a child control iteratively by specifying an Option base class object as seach criteria.
		/// This method provides a basis for finding a child control that doesn't rely on those that iterate all children.
		/// </summary>
		/// <param name="text">text to search for, exact match on text</param>
		/// <returns>Option when match is found</returns>
		public IHtmlOptionElementTarget FindOptionByText(string text)
		{
			// Stays null when nothing matches, so the caller sees null rather than an exception.
			IHtmlOptionElementTarget ret = null;

			#region RaltaRix Virtual Modifications

			// Options rebuilds its collection from the native side on every read, so each Find
			// call costs one native read per option.
			foreach (IHtmlElementTarget i in Options)
			{
				// Entries that are not option targets are skipped; == on strings is an exact,
				// case-sensitive match, and the first match wins.
				if (i is IHtmlOptionElementTarget && ((IHtmlOptionElementTarget) i).Text == text)
				{
					ret = (IHtmlOptionElementTarget) i;
					break;
				}
			}

			#endregion

			return ret;
		}
	

		/// <summary>
		/// Returns the first Option in the Options collection, found by iterating the collection.
		/// Useful when perfoming ByOrdinal actions on child controls, this provides an alternative
		/// to finding a child control iteratively by specifying an Option base class object as seach criteria.
		/// This method provides a basis for finding a child control that doesn't rely on those that iterate all children.
		/// </summary>
		/// <param name="value">value to search for, exact match on attribute</param>
		/// <returns>Option when match is found</returns>
		public IHtmlOptionElementTarget FindOptionByValue(string value)
		{
			// Stays null when no option's Value matches.
			IHtmlOptionElementTarget ret = null;

			#region RaltaRix Virtual Modifications

			foreach (IHtmlElementTarget i in Options)
			{
				// Exact, case-sensitive comparison on Value; the loop stops at the first match, so
				// duplicate values resolve to the earliest option.
				if (i is IHtmlOptionElementTarget && ((IHtmlOptionElementTarget) i).Value == value)
				{
					ret = (IHtmlOptionElementTarget) i;
					break;
				}
			}

			#endregion

			return ret;
		}

		#endregion // Public Methods

		#region Protected Methods

		/// <summary>
		/// Get all the available options in the control.
		/// </summary>
		/// <returns>
		/// The options in the control.
		/// </returns>
		[SuppressMessage("Microsoft.MSInternal", "CA908:AvoidTypesThatRequireJitCompilationInPrecompiledAssemblies", Justification = "approved by Product Architect Sam Carter; impact minimal")]
		protected virtual VirtualHtmlCollection GetOptions()
		{
			// When called off the UI thread, the method re-invokes itself there. The delegate is
			// created once and kept in mGetOptionsDelegate for later calls.
			if ( SynchronizeInvoke.InvokeRequired )
			{
				if ( mGetOptionsDelegate == null )
					mGetOptionsDelegate = new GetOptionsDelegate( GetOptions );
		
				// The marshaled result is cast with as, so anything other than a
				// VirtualHtmlCollection comes back as null.
				return SynchronizeInvoke.Invoke( mGetOptionsDelegate, null ) as VirtualHtmlCollection;
			}

			try
			{
				// Builds a fresh snapshot: one native length read, then one GetItem per index. For
				// 3 options that is 1 length call and 3 item calls.
				int lengthOfOptions = NativeSelectElement.GetLength(ref mObjectId);
				VirtualHtmlElementTarget[] virtualHtmlElements = new VirtualHtmlElementTarget[lengthOfOptions];
				
				for (int i=0; i<lengthOfOptions; i++)
				{
					IVirtualHtmlOptionElement element = NativeSelectElement.GetItem(ref mObjectId, i, 0);

					// Each native option is wrapped through VirtualControlContainer; the as-cast
					// leaves a null slot if the wrapper is not an option target.
					virtualHtmlElements[i] = VirtualControlContainer.GetVirtualTargetForVirtualInterface(element, false) as VirtualHtmlOptionElementTarget;
				}

				// Array covariance lets the VirtualHtmlElementTarget array be passed as
				// VirtualObject[] to the collection constructor.
				VirtualObject[] x = virtualHtmlElements;

				VirtualHtmlCollection coll = new VirtualHtmlCollection(x);

				return coll;
			}
			catch (Exception ex)
			{
				// Any failure is published to diagnostics and then rethrown with its original
				// stack by the bare throw.
				Diagnostic.PublishException( ex, null );
				throw;
			}
		}

		/// <summary>
		/// Get the count of options in the select list.
		/// </summary>
		/// <returns>
		/// The count of option in this select list.
		/// </returns>
		[SuppressMessage("Microsoft.MSInternal", "CA908:AvoidTypesThatRequireJitCompilationInPrecompiledAssemblies", Justification = "approved by Product Architect Sam Carter; impact minimal")]
		protected virtual int GetLength()
		{
			//
			// Dispatch to the UI Thread if needed
			//
			if ( SynchronizeInvoke.InvokeRequired )
			{
				// The delegate is created on first marshaled use and reused afterwards.
				if ( mGetLengthDelegate == null )
					mGetLengthDelegate = new GetLengthDelegate( GetLength );

				// The boxed int returned by Invoke is unboxed back to int.
				return (int) SynchronizeInvoke.Invoke( mGetLengthDelegate, null );
			}

			try
			{				
				// Always a live native read; nothing is cached, so the count reflects the current
				// option list.
				return NativeSelectElement.GetLength(ref mObjectId);
			}
			catch (Exception ex)
			{
				Diagnostic.PublishException( ex, null );
				throw;
			}
		}

		
		/// <summary>
		/// Gets the item in this Select Element's options collection at the specifed index.
		/// </summary>
		/// <param name="index">Index of the select element's option to get.</param>
		/// <returns>VirtualHtmlOptionElementTarget object.</returns>
		[SuppressMessage("Microsoft.MSInternal", "CA908:AvoidTypesThatRequireJitCompilationInPrecompiledAssemblies", Justification = "approved by Product Architect Sam Carter; impact minimal")]
		protected virtual VirtualHtmlOptionElementTarget GetItemByIndex(int index)
		{
			//
			// Dispatch to the UI Thread if needed
			//
			if ( SynchronizeInvoke.InvokeRequired )
			{
				if ( mGetItemByIndexDelegate == null )
					mGetItemByIndexDelegate = new GetItemByIndexDelegate( GetItemByIndex );
		
				// The index is boxed into the argument array that Invoke hands to the UI-thread
				// call.
				object[] args = new object[] { index };

				return SynchronizeInvoke.Invoke( mGetItemByIndexDelegate, args ) as VirtualHtmlOptionElementTarget;
			}
			try
			{
				// Fetches one option natively by position, using the GetItem overload with a
				// second argument of 0.
				IVirtualHtmlOptionElement element = NativeSelectElement.GetItem(ref mObjectId, index, 0);

				VirtualHtmlOptionElementTarget x = VirtualControlContainer.GetVirtualTargetForVirtualInterface(element, false) as VirtualHtmlOptionElementTarget;

				return x;
			}
			catch (Exception ex)
			{
				Diagnostic.PublishException( ex, null );
				throw;
			}
		}

		/// <summary>
		/// Gets the item in this Select Element's options collection that contains the specified text.
		/// </summary>
		/// <param name="text">Text property of the select element' option to get.</param>
		/// <returns>VirtualHtmlOptionElementTarget object.</returns>
		[SuppressMessage("Microsoft.MSInternal", "CA908:AvoidTypesThatRequireJitCompilationInPrecompiledAssemblies", Justification = "approved by Product Architect Sam Carter; impact minimal")]
		protected virtual VirtualHtmlOptionElementTarget GetItemByText(string text, out bool methodNotFound)
		{
			// Must be assigned before any return because it is an out parameter; false is the
			// default meaning the native method exists.
			methodNotFound = false;
			
			//
			// Dispatch to the UI Thread if needed
			//
			if ( SynchronizeInvoke.InvokeRequired )
			{
				if ( mGetItemByTextDelegate == null )
					mGetItemByTextDelegate = new GetItemByTextDelegate( GetItemByText );
		
				// methodNotFound has its own slot in the argument array so that the UI-thread call
				// can write its out value back there.
				object[] args = new object[] { text, methodNotFound };

				VirtualHtmlOptionElementTarget result = SynchronizeInvoke.Invoke( mGetItemByTextDelegate, args ) as VirtualHtmlOptionElementTarget;

				// After Invoke, args[1] holds the out value set on the UI thread; copying it back
				// lets callers on any thread see a missing method.
				methodNotFound = (bool) args[1];

				return result;
			}
			try
			{
				// Native lookup by option text, avoiding a scan of every option.
				IVirtualHtmlOptionElement element = NativeSelectElement.GetItemByText(ref mObjectId, text);

				VirtualHtmlOptionElementTarget x = VirtualControlContainer.GetVirtualTargetForVirtualInterface(element, false) as VirtualHtmlOptionElementTarget;;

				return x;
			}
			catch (Exception ex) 
			{
				// BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance.
				if (ex is System.Reflection.TargetInvocationException && HtmlUtilities.IsMethodNotFoundException("GetItemByText", ex))
				{
					// Only a TargetInvocationException that HtmlUtilities identifies as a missing
					// GetItemByText is swallowed. It returns null with the flag set so callers can
					// fall back to FindOptionByText; all other failures are published and
					// rethrown.
					methodNotFound = true;
					return null;
				}

				Diagnostic.PublishException( ex, null );
				throw;
			}
		}

		/// <summary>
		/// Gets the item in this Select Element's options collection that contains the specified "value".
		/// </summary>
		/// <param name="value">Value property of the select element' option to get.</param>
		/// <returns>VirtualHtmlOptionElementTarget object.</returns>
		[SuppressMessage("Microsoft.MSInternal", "CA908:AvoidTypesThatRequireJitCompilationInPrecompiledAssemblies", Justification = "approved by Product Architect Sam Carter; impact minimal")]
		protected virtual VirtualHtmlOptionElementTarget GetItemByValue(string value, out bool methodNotFound)
		{
			//
			// BUG-60456: added methodNotFound argument to allow for fallback to much slower FindOptionByValue when method isn't available
			//
			methodNotFound = false;
			
			//
			// Dispatch to the UI Thread if needed
			//
			if ( SynchronizeInvoke.InvokeRequired )
			{
				if ( mGetItemByValueDelegate == null )
					mGetItemByValueDelegate = new GetItemByValueDelegate( GetItemByValue );
		
				// As in GetItemByText, the out flag gets an array slot so the marshaled call can
				// report it back.
				object[] args = new object[] { value, methodNotFound };

				VirtualHtmlOptionElementTarget result = SynchronizeInvoke.Invoke( mGetItemByValueDelegate, args ) as VirtualHtmlOptionElementTarget;

				//
				// BUG-60456: pass back potential change to methodNotFound
				//
				methodNotFound = (bool) args[1];

				return result;
			}

			try
			{
				// Native lookup by value attribute, used by all value-based select and remove
				// methods.
				IVirtualHtmlOptionElement element = NativeSelectElement.GetItemByValue(ref mObjectId, value);

				VirtualHtmlOptionElementTarget x = VirtualControlContainer.GetVirtualTargetForVirtualInterface(element, false) as VirtualHtmlOptionElementTarget;;

				return x;
			}
			catch (Exception ex) 
			{
				// BUG-802905 - upgrade to a minimum Torrovio Browser Extension version 3.19 or later for improved performance.
				if (ex is System.Reflection.TargetInvocationException && HtmlUtilities.IsMethodNotFoundException("GetItemByValue", ex))
				{
					// A missing native GetItemByValue is turned into null plus the flag instead of
					// an exception, which triggers the FindOptionByValue fallback.
					methodNotFound = true;
					return null;
				}

				Diagnostic.PublishException( ex, null );
				throw;
			}
		}
		#endregion // Protected Methods

		#region IHtmlComboBoxElement

		/// <summary>
		/// Gets the number of options in the control.
		/// </summary>
		/// <value>
		/// The number of options in the control.
		/// </value>
		public virtual int Count
		{
			get
			{
				// Each read is a fresh native length call, marshaled to the UI thread when needed.
				return GetLength();
			}
		}

		/// <summary>
		/// Gets the collection of items as an array of strings.
		/// </summary>
		/// <param name="gdi">This overload allows this method to be used by Psydo</param>
		/// <value>
		/// The items of this control.
		/// </value>
		public string[] GetItems(bool gdi)
		{
			// Options is read once into a local because every access rebuilds the collection from
			// the native side.
			IHtmlCollection options = Options;

			string[] items = new string[options.Length];
			for (int i = 0; i < options.Length; i++)
			{
				IHtmlOptionElementTarget option = (IHtmlOptionElementTarget)options[i];
				// Texts are returned in option order, so items[i] lines up with option index i.
				items[i] = option.Text;
			}
			return items;
		}

		#endregion


		#region IVirtualHtmlSelectElement Members

		#region Declarations

		/// <summary>
		/// Provides access to the native virtual object 
		/// from the derived target class.
		/// </summary>
		[Browsable( false )]
		public IVirtualHtmlSelectElement NativeSelectElement
		{
			get
			{
				// Guards every native access; after disposal, callers get ObjectDisposedException
				// instead of a null reference.
				if ( IsDisposed )
					throw new ObjectDisposedException( GetType().Name );

				return mNativeSelectElement;
			}
		}  

		#endregion

		#region Properties
		
		/// <summary>
		/// Gets or sets whether to allow multiple item selection.
		/// </summary>
		/// <value>
		/// <c>true</c> to allow multiple item selection; <c>false</c> to allow only one item selection.
		/// </value>
		public bool Multiple
		{
			// Pass-through to the native multiple attribute; SelectedIndices in the list-box
			// subclass depends on it.
			get { return NativeSelectElement.GetMultiple(ref mObjectId); }
			set { NativeSelectElement.SetMultiple(ref mObjectId, value); }
		}

		/// <summary>
		/// Gets or sets the number of options that this control displays.
		/// </summary>
		/// <value>
		/// The number of options that this control displays.
		/// </value>
		public int SelectSize
		{
			// Pass-through to the native size, the number of rows displayed.
			get { return NativeSelectElement.GetSize(ref mObjectId); } 
			set { NativeSelectElement.SetSize(ref mObjectId, value); }
		}

		#endregion

		#endregion

		#region IHtmlSelectElement Members

		#region Properties
		
		/// <summary>
		/// Gets the value of the selected item of this control.
		/// </summary>
		/// <value>
		/// The value of the selected item in this control. <c>null</c> if no item is selected.
		/// </value>
		[Browsable(false)]
		public virtual string SelectedValue 
		{ 
			get 
			{ 
				IHtmlOptionElementTarget option = SelectedOption;
                // Null when SelectedOption is null, that is, when nothing is selected.
                return option?.Value;
            } 
		}  

		/// <summary>
		/// Gets the text of the selected item of this control.
		/// </summary>
		/// <value>
		/// The text of the selected item in this control. <c>null</c> if no item is selected.
		/// </value>
		[Browsable(false)]
		public virtual string SelectedText
		{
			get 
			{ 
				IHtmlOptionElementTarget option = SelectedOption;
				// Null when nothing is selected; otherwise the selected option's text.
				return option == null ? null : option.Text;
			}
		}

		/// <summary>
		/// Gets a reference to the selected option of this control.
		/// </summary>
		/// <returns>
		/// The selected option of this control. <c>null</c> if no option is selected.
		/// </returns>
		[Browsable(false)]
        public virtual IHtmlOptionElementTarget SelectedOption
		{
			get
			{
				IHtmlOptionElementTarget target = null;

				// SelectedIndex is -1 when nothing is selected, so any index of 0 or more triggers
				// a lookup.
				if (-1 < SelectedIndex)
				{
					// BUG-70318 - GetItem/int is not guaranteed in non Torrovio Remote Browser; must use GetItem(int, bool)
					target = GetItemByIndex(SelectedIndex);

					// If the native fetch yields no option target, the code falls back to indexing
					// a freshly built Options collection.
					if (target == null)
						target = Options[SelectedIndex] as IHtmlOptionElementTarget;									
				}

				return target;
			}
		}
		
		/// <summary>
		/// Gets or sets the position of the currently selected option.
		/// </summary>
		/// <value>
		/// The position of the currently selected option,
		/// indexed from <c>0</c>.
		/// The index of the default item is <c>-1</c>.
		/// </value>
		[Browsable(false)]
		public virtual int SelectedIndex
		{
			// Both accessors go straight to the native element; the setter does not raise change,
			// unlike SelectOptionByIndex with raiseEvent true.
			get { return NativeSelectElement.GetSelectedIndex(ref mObjectId); }
			set { NativeSelectElement.SetSelectedIndex(ref mObjectId, value); }
		}

		/// <summary>
		/// Gets a collection of options in this control.
		/// </summary>
		/// <returns>
		/// A collection of options in this control.
		/// </returns>
		[Browsable(false)]
		public VirtualHtmlCollection Options
		{
			// Returns a new collection built by GetOptions on every read, so callers looping over
			// it should keep it in a local.
			get { return GetOptions(); }
		}
		
		#endregion
		#endregion // IHtmlSelectElement Implementations
		#region Implementation of IBrowserTarget

		/// <summary>
		/// Gets the value of this target. For a select element, this will return the value of the currently selected option.
		/// </summary>
		/// <value>The value of this target.</value>
		[Browsable( true )]
		[ReadOnly( true )]
		[Description( "Gets value of this target." )]
		public override string Value
		{
			get
			{
				// Never returns null: no selection yields string.Empty, the same result as a
				// selected option whose value is empty.
				string val = SelectedValue;
				if ( val != null )
					return val;
				else
					return string.Empty;
			}
		}

		#endregion // Implementation of IBrowserTarget

		#region Implementation of IHtmlFormElement

		/// <summary>
		/// Gets the form this control is part of.
		/// </summary>
		/// <value>
		/// The form this control is part of, <c>null</c> if it does not exist or cannot be found.
		/// </value>
		[Browsable(false)]
        [Description("The form this control is part of.")]
        public IHtmlFormElementTarget FormElement
		{
			// Delegates to GetFormElement and returns its result as is.
			get { return GetFormElement(); }
		}

		#endregion

		//=======================================================================
		// Methods
		//=======================================================================
		#region Public Methods

		/// <summary>
		/// Overrides Initialize(). Selects the appropriate
		/// native control from the incoming control array and initializes
		/// this adapter itself.
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="virtualControls"></param>
		/// <param name="container"></param>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			// The first control implementing IVirtualHtmlSelectElement wins; any later ones are
			// ignored.
			foreach ( object virtualControl in virtualControls )
			{
				if ( virtualControl is IVirtualHtmlSelectElement )
				{
					mNativeSelectElement = (IVirtualHtmlSelectElement) virtualControl;
					break;
				}
			}

			// Fails before base.Initialize runs when no select element was supplied, so every
			// later native call can rely on the field.
			if ( mNativeSelectElement == null )
			{
				throw new Torrovio.Exceptions.BaseApplicationException("IVirtualHtmlSelectElement not found in virtualControls list");
			}

			// The base is initialized only after the native select element has been captured.
			base.Initialize(uri, virtualControls, container);

		}

		#endregion // Public Methods

		#region Delegates
		/// <summary>
		/// Delegate type used for thread marshaling.
		/// </summary>
		private delegate VirtualHtmlElementTarget GetItemByIndexDelegate(int index);

		/// <summary>
		/// Delegate type used for thread marshaling.
		/// </summary>
		private delegate VirtualHtmlOptionElementTarget GetItemByTextDelegate(string text, out bool methodNotFound);

		/// <summary>
		/// Delegate type used for thread marshaling.
		/// </summary>
		private delegate VirtualHtmlOptionElementTarget GetItemByValueDelegate(string value, out bool methodNotFound);

		/// <summary>
		/// Delegate type used for thread marshaling.
		/// </summary>
		private delegate int GetLengthDelegate();

		/// <summary>
		/// Delegate type used for thread marshaling.
		/// </summary>
		private delegate VirtualHtmlCollection GetOptionsDelegate();
		#endregion
	}
}
