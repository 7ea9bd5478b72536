/*
 * Wraps one property of a component as a body fitting: a readable property becomes the output side
 * and a writable one the input side, both on the same component. When the property is itself an
 * IMutableMember, the fitting subscribes to its MemberRenamed event to recompute DisplayName, and
 * Dispose detaches that handler.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Automation
{
    /// <summary>
    ///  This class is the concrete implementation of the BaseFitting class that will be
    ///  used when connecting properties on automation components.
    /// </summary>
    public class DataFitting : BaseFitting
    {
		private IMutableMember mMutableMember;

		public bool SuppressDebugEvaluation { get; set; }

		public override FittingType FittingType
		{
			get
			{
				return FittingType.Body;
			}
		}

		/// <summary>
		/// The display name comes from HierarchyHelper; a null property throws only after the base
		/// constructor has run.
		/// </summary>
		public DataFitting(ComponentIdentity componentId, PropertyInfo propertyInfo, IServiceProvider serviceProvider)
			: base (serviceProvider)
		{
			if (propertyInfo == null)
			{
				throw new ArgumentNullException("propertyInfo");
			}

			string displayName = RaltaRix.Utils.HierarchyHelper.GetMemberDisplayName(propertyInfo);
			Construct(componentId, propertyInfo, displayName);
		}

		public DataFitting(ComponentIdentity componentId, PropertyInfo propertyInfo, string displayName, IServiceProvider serviceProvider)
			: base(serviceProvider)
		{
			if (propertyInfo == null)
			{
				throw new ArgumentNullException("propertyInfo");
			}

			Construct(componentId, propertyInfo, displayName);
		}

		public override void Dispose()
		{
			if (mMutableMember != null)
			{
				mMutableMember.MemberRenamed -= new EventHandler<MemberRenameEventArgs>(DataFitting_MemberRenamed);
				mMutableMember = null;
			}

			base.Dispose();
		}

		#region Private Methods
		/// <summary>
		/// A read-write property fills both sides; a property that is neither readable nor writable
		/// leaves both unset.
		/// </summary>
		private void Construct(ComponentIdentity componentId, PropertyInfo propertyInfo, string displayName)
		{
			DisplayName = displayName;

			if (propertyInfo.CanRead)
			{
				OutComponentId = componentId;
				OutMember = propertyInfo;
			}

			if (propertyInfo.CanWrite)
			{
				InComponentId = componentId;

				InMember = propertyInfo;
			}

			if (propertyInfo is IMutableMember)
			{
				mMutableMember = (IMutableMember)propertyInfo;
				mMutableMember.MemberRenamed += new EventHandler<MemberRenameEventArgs>(DataFitting_MemberRenamed);
			}
		}

		private void DataFitting_MemberRenamed(object sender, MemberRenameEventArgs e)
		{
			// The sender is expected to be the renamed property; any other sender arrives as null
			// and makes OnMemberRename throw.
			OnMemberRename(sender as PropertyInfo, e.NewName);
		}

		protected virtual void OnMemberRename(PropertyInfo propertyInfo, string newName)
		{
			if (propertyInfo == null)
			{
				throw new ArgumentNullException("propertyInfo");
			}

			string displayName = RaltaRix.Utils.HierarchyHelper.GetMemberDisplayName(propertyInfo);

			if (displayName == null)
			{
				displayName = propertyInfo.Name;
			}
			DisplayName = displayName;
		}
		#endregion
	}
}
