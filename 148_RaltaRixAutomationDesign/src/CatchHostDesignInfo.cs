/*
 * Design-time info for catch hosts that forbids renaming the instance and otherwise keeps the
 * ConnectableHostDesignInfo behaviour.
 */
using System;

using RaltaRix;

using RaltaRix.TypeManagement;
using RaltaRix.Design;
using RaltaRix.Automation;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Services;

namespace RaltaRix.Automation.Design
{
	[Serializable()]
	public class CatchHostDesignInfo : ConnectableHostDesignInfo
	{
		#region Construction
		public CatchHostDesignInfo()
		{

		}
		#endregion

		#region Properties

		public override bool CanRenameInstance
		{
			get	{	return false;	}
		}
		#endregion
	}
}
