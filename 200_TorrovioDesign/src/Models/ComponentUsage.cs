/*
 * Describes one place where an automation is used by a connectable host, with the member details
 * shown for it and a replace status and visibility flag that notify bindings. The constructor
 * validates its inputs and derives DisplayName and NoMemberTypeBackground once, so neither can
 * change afterwards.
 */
using System;
using System.Collections.Generic;
using Torrovio.Core.Shared.ViewModels;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.Design.Models
{
	public class ComponentUsage : ModelBindableBase
	{
		private ReplaceStatus mReplaceStatus;
		/// <summary>
		/// Entries stay visible in member details until this flag is cleared.
		/// </summary>
		private bool mVisibleInMemberDetails = true;
		
		public IEnumerable<MemberPrototype> MemberPrototypes { get; set; } = Array.Empty<MemberPrototype>();

		public ComponentUsage(ComponentIdentity automationId, string automationName, ComponentIdentity connectableHostId, string connectableHostName, string memberDetails)
		{
			// Both ids and automationName must be non-empty. connectableHostName and memberDetails
			// only have to be non-null, so empty strings pass.
			if (ComponentIdentity.IsNullOrEmpty(automationId))
			{
				throw new ArgumentNullException(nameof(automationId));
			}

			if (string.IsNullOrEmpty(automationName))
			{
				throw new ArgumentNullException(nameof(automationName));
			}

			if (ComponentIdentity.IsNullOrEmpty(connectableHostId))
			{
				throw new ArgumentNullException(nameof(connectableHostId));
			}

			AutomationId = automationId;
			AutomationName = automationName;
			ConnectableHostId = connectableHostId;
			ConnectableHostName = connectableHostName ?? throw new ArgumentNullException(nameof(connectableHostName));
			MemberDetails = memberDetails ?? throw new ArgumentNullException(nameof(memberDetails));

			// Blank member details are replaced by "P" and the host name is shown instead. For
			// example, memberDetails " " with host "Main" gives MemberDetails "P", DisplayName
			// "Main" and NoMemberTypeBackground true. ConnectableHostName is assigned above, so it
			// is ready here.
			if (string.IsNullOrWhiteSpace(MemberDetails))
			{
				MemberDetails = "P";
				NoMemberTypeBackground = true;
				DisplayName = ConnectableHostName;
			}
			else
			{
				DisplayName = MemberDetails;
			}
		}

		public ComponentIdentity AutomationId { get; }

		public string AutomationName { get; }

		public ComponentIdentity ConnectableHostId { get; }

		public string ConnectableHostName { get; }

		public string MemberDetails { get; }

		public string DisplayName { get; }

		public bool NoMemberTypeBackground { get; }

		public ReplaceStatus ReplaceStatus
		{
			get
			{
				return mReplaceStatus;
			}
			set
			{
				mReplaceStatus = value;
				RaisePropertyChanged(nameof(ReplaceStatus));
			}
		}

		public bool VisibleInMemberDetails
		{
			get
			{
				return mVisibleInMemberDetails;
			}
			set
			{
				mVisibleInMemberDetails = value;
				RaisePropertyChanged(nameof(VisibleInMemberDetails));
			}
		}
	}
}
