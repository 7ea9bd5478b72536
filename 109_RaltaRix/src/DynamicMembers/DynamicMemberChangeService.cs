/*
 * Relays member add, remove, change and rename notifications to whoever subscribes to this
 * singleton service. BeginUpdate sets a flag that makes every On* method return without raising
 * anything until EndUpdate clears it, and the suppressed notifications are dropped rather than
 * queued. The flag is a plain boolean, so when BeginUpdate and EndUpdate pairs are nested, the
 * first EndUpdate resumes notifications.
 */
using System;
using RaltaRix.Design;
using RaltaRix.Reflection;
using System.Reflection;
using System.ComponentModel.Design;
using Torrovio.RaltaRix;

namespace RaltaRix.DynamicMembers
{
	/// <summary>
	/// used to notify other objects in the IServiceProvider that a member has changed (or been renamed or added or removed)
	/// 
	/// subscribers of this service mean they expect to recieve notification of change
	/// </summary>
	[Torrovio.RaltaRix.ServiceAttribute(typeof(IMemberChangeService), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.All)]
	public class DynamicMemberChangeService : IMemberChangeService
	{
		private bool mUpdating = false;

		public event EventHandler<MemberEventArgs> MemberAdded;

		public event EventHandler<MemberEventArgs> MemberRemoved;

		public event EventHandler<MemberChangedEventArgs> MemberChanged;

		public event EventHandler<MemberRenameEventArgs> MemberRenamed;
		
		public void BeginUpdate()
		{
			mUpdating = true;
		}
		
		public void EndUpdate()
		{
			mUpdating = false;
		}

		/// <summary>
		/// Subscribers run synchronously in subscription order, and an exception from one of them
		/// stops the rest.
		/// </summary>
		public void OnMemberAdded(MemberInfo memberInfo, ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider)
		{
			if (mUpdating)
				return;

			if (MemberAdded != null)
			{
				MemberEventArgs args = new MemberEventArgs(memberInfo, instanceUniqueId, memberProvider);
				MemberAdded(this, args);
			}
		}

		public void OnMemberRemoved(MemberInfo memberInfo, ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider)
		{
			if (mUpdating)
				return;

			if (MemberRemoved != null)
			{
				MemberEventArgs args = new MemberEventArgs(memberInfo, instanceUniqueId, memberProvider);
				MemberRemoved(this, args);
			}
		}
		
		/// <summary>
		/// This overload gives subscribers no provider. The overload below includes the provider
		/// and passes memberInfo as both the new and the old member.
		/// </summary>
		public void OnMemberChanged(MemberInfo memberInfo, MemberInfo oldMemberInfo, ComponentIdentity instanceUniqueId)
		{
			if (mUpdating)
				return;

			if (MemberChanged != null)
			{
				MemberChangedEventArgs args = new MemberChangedEventArgs(memberInfo, oldMemberInfo, instanceUniqueId, null);
				MemberChanged(this, args);
			}
		}

		public void OnMemberChanged(MemberInfo memberInfo, ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider)
		{
			if (mUpdating)
				return;

			if (MemberChanged != null)
			{
				MemberChangedEventArgs args = new MemberChangedEventArgs(memberInfo, memberInfo, instanceUniqueId, memberProvider);
				MemberChanged(this, args);
			}
		}

		/// <summary>
		/// This overload carries both member infos and no provider. The next one includes the
		/// provider and passes memberInfo as both the new and the old member.
		/// </summary>
		public void OnMemberRenamed(string oldName, string newName, MemberInfo memberInfo, MemberInfo oldMemberInfo, ComponentIdentity instanceUniqueId)
		{
			if (mUpdating)
				return;

			if (MemberRenamed != null)
			{
				MemberRenameEventArgs args = new MemberRenameEventArgs(oldName, newName, memberInfo, oldMemberInfo, instanceUniqueId, null);
				MemberRenamed(this, args);
			}
		}

		public void OnMemberRenamed(string oldName, string newName, MemberInfo memberInfo, ComponentIdentity instanceUniqueId, IDynamicMemberProvider memberProvider)
		{
			if (mUpdating)
				return;

			if (MemberRenamed != null)
			{
				MemberRenameEventArgs args = new MemberRenameEventArgs(oldName, newName, memberInfo, memberInfo, instanceUniqueId, memberProvider);
				MemberRenamed(this, args);
			}
		}
   }
}
