/*
 * Design-time info for connectable events: the host must always host a member, it always executes,
 * and showing keys is turned off, with everything else left to ConnectableHostDesignInfo.
 */
using RaltaRix;

using RaltaRix.TypeManagement;
using RaltaRix.Design;
using RaltaRix.Automation;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Services;

namespace RaltaRix.Automation.Design
{
	public class ConnectableEventDesignInfo : ConnectableHostDesignInfo
	{
		#region Construction

		public ConnectableEventDesignInfo()
		{

		}
		#endregion

		#region Properties

		#region Must be strictly enforced AND can't be changed
		public override bool MustHostMember
		{
			get	{	return true;}
		}

		public override bool AlwaysExecutes
		{
			get	{	return true;	}
		}
		#endregion

		#region Overriddens
		public override bool AllowShowKeys
		{
			get { return false; }
		}

		#endregion
		#endregion
	}
}
