/*
 * Contract for a control that serves as a prototype for clones: it holds a Key, its Clones list
 * and links to its Prototype and a NextKey control. It can detach targets from clones and raises
 * CloneStateChanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.ComponentModel;
using RaltaRix.DynamicMembers;
using RaltaRix.Design;
using RaltaRix.Automation;
using RaltaRix.Serialization;

namespace RaltaRix.Adapters
{
	public interface ICloneableControl : IControl, IDynamicMemberProvider, IDynamicEventHandler, 
		IDynamicMethodHandler, IDynamicPropertyHandler, IComparable, IKeyProvider
	{
	   
		string Key { get; set; }

		ControlList Clones { get; }

		ICloneableControl Prototype { get; set; }
		ICloneableControl NextKey { get; set; }
		void DetachTargetsFromClones();
		/// <summary>
		/// Both flags are false when a caller omits them.
		/// </summary>
		void FireCloneStateChangedEvent(bool controlDestroyed = false, bool lastCloneRemoved = false);
		event EventHandler<CloneStateChangedEventArgs> CloneStateChanged;
	}
}
