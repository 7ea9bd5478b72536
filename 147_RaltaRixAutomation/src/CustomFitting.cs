/*
 * Builds body fittings that link a component's members to the block diagram, either from a single
 * member or from an explicit pair of input and output members that may belong to different
 * components. A property becomes the output side when readable and the input side when writable,
 * while any other single member is used only as the input side. For an IMutableMember property,
 * the fitting listens to the member change service so that a rename of its input or output member
 * refreshes DisplayName, and Dispose removes that subscription and drops the provider.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Utils;

namespace RaltaRix.Automation
{
    public class CustomFitting : BaseFitting
    {
        protected IServiceProvider mServiceProvider;

        private IMemberChangeService mMemberChangeService;

        public override FittingType FittingType
        {
            get
            {
                return FittingType.Body;
            }
        }

		public CustomFitting(string displayName, ComponentIdentity componentId, MemberInfo memberInfo, IServiceProvider serviceProvider)
			: base(serviceProvider)
		{
			mServiceProvider = serviceProvider;

			this.DisplayName = displayName;

			// A read-write property sets both sides to the same component; a write-only one leaves
			// the output side unset.
			PropertyInfo inProperty = memberInfo as PropertyInfo;
			if (inProperty != null)
			{
				if (inProperty.CanRead)
				{
					OutComponentId = componentId;
					OutMember = inProperty;
				}

				if (inProperty.CanWrite)
				{
					InComponentId = componentId;
					InMember = inProperty;
				}

				if (inProperty is IMutableMember)
				{
					mMemberChangeService = serviceProvider.GetService(typeof(IMemberChangeService)) as IMemberChangeService;
					if (mMemberChangeService != null)
					{
						mMemberChangeService.MemberRenamed += this.DataFitting_MemberRenamed;
					}
				}
				// Returns early, so the property path skips the assignments below, which would
				// reset the output side to Empty and null.
				return;
			}
			ValidateInMember(memberInfo);

			this.InMember = memberInfo;
			this.InComponentId = componentId;
			this.OutComponentId = ComponentIdentity.Empty;
			this.OutMember = null;
			this.DisplayName = displayName;
		}

		/// <summary>
		/// This overload takes both sides as given and never subscribes to renames, so its
		/// DisplayName stays as passed.
		/// </summary>
		public CustomFitting(string displayName, ComponentIdentity inComponentId, MemberInfo inMember, ComponentIdentity outComponentId, MemberInfo outMember, IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            mServiceProvider = serviceProvider;

            ValidateInMember(inMember);
			ValidateOutMember(outMember);

            this.InComponentId = inComponentId;
            this.InMember = inMember;
            this.OutComponentId = outComponentId;
            this.OutMember = outMember;

            this.DisplayName = displayName;
        }

        #region Dispose Method
        public override void Dispose()
		{
			if (mMemberChangeService != null)
			{
				mMemberChangeService.MemberRenamed -= new EventHandler<MemberRenameEventArgs>(DataFitting_MemberRenamed);
				mMemberChangeService = null;
			}
			mServiceProvider = null;
			base.Dispose();
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// When the event's instance matches the input component, only the input member's name is
		/// compared; the output member is checked only for events from a different component.
		/// </summary>
		private void DataFitting_MemberRenamed(object sender, MemberRenameEventArgs e)
        {
            if (e.InstanceUniqueId == this.InComponentId)
            {
                if (this.InMember != null && this.InMember.Name == e.OldName)
                {
                    OnMemberRename(e.MemberInfo, e.NewName);
                }
            }
            else if (e.InstanceUniqueId == this.OutComponentId)
            {
                if (this.OutMember != null && this.OutMember.Name == e.OldName)
                {
                    OnMemberRename(e.MemberInfo, e.NewName);
                }
            }
        }

		/// <summary>
		/// The new name comes from the event's member info through HierarchyHelper, falling back to
		/// the member's Name when the helper returns null.
		/// </summary>
		protected virtual void OnMemberRename(MemberInfo memberInfo, string newName)
		{
			if (memberInfo == null)
			{
				throw new ArgumentNullException("memberInfo");
			}

			string displayName = RaltaRix.Utils.HierarchyHelper.GetMemberDisplayName(memberInfo);

			if (displayName == null)
			{
				displayName = memberInfo.Name;
			}
			DisplayName = displayName;
		}

        protected void ValidateInMember(MemberInfo inMember)
        {
            if (inMember == null)
            {
                return;
            }

            if (inMember.MemberType == MemberTypes.Method)
            {
                return;
            }

            if (inMember.MemberType == MemberTypes.Property)
            {
                bool canWrite = ((PropertyInfo)inMember).CanWrite;
                return;
            }
        }

		protected void ValidateOutMember(MemberInfo outMember)
		{
			if (outMember == null)
			{
				return;
			}

			if (outMember.MemberType == MemberTypes.Event)
			{
				return;
			}

			if (outMember.MemberType == MemberTypes.Property)
			{
				bool canRead = ((PropertyInfo)outMember).CanRead;
				return;
			}
		}

		#endregion
	}
}
