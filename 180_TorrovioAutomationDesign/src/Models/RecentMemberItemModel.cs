/*
 * Bindable entry for a reflected member shown in a recent-members list, with lock and availability
 * flags that notify bound views. DisplayName picks the best label for the member, and sorting
 * places entries marked PriorityCompare first, then orders them by that label ignoring case.
 */
using System.Reflection;
using Torrovio.Core.Shared.ViewModels;
using RaltaRix.DynamicMembers;
using Torrovio.Design.Models;

namespace Torrovio.Automation.Design.Models
{
    public class RecentMemberItemModel : ModelBindableBase, IComparable, IComparable<RecentMemberItemModel>, IPriorityCompareItem
    {
        #region Fields

        private bool mIsLocked;
        private bool mIsAvailable;

        #endregion Fields

        #region Properties

        public string AliasName { get; set; }

        /// <summary>
        /// Resolution order: an alias that differs from Member.Name wins, then the alias of a
        /// dynamic method (falling back to the member name), then the alias of a dynamic property,
        /// then Member.Name. For example, AliasName "Go" on a method named "Run" shows "Go", while
        /// AliasName "Run" falls through to the later checks.
        /// </summary>
        public virtual string DisplayName
        {
            get
            {
                if (Member == null)
                    return string.Empty;

                if (!string.IsNullOrWhiteSpace(AliasName) && Member.Name != AliasName)
                {
                    return AliasName;
                }
                else if (Member is DynamicMethodInfo dynamicMethodInfo)
                {
                    return dynamicMethodInfo.AliasName ?? Member.Name;
                }
                else if (Member is DynamicPropertyInfo dynamicPropertyInfo)
                {
                    // Unlike the dynamic method branch, this branch has no fallback to
                    // Member.Name.
                    return dynamicPropertyInfo.AliasName;
                }

                return Member.Name;
            }
        }

        public String Description { get; set; }

        public virtual MemberInfo Member { get; set; }

        public bool IsLocked { get { return mIsLocked; } set { mIsLocked = value; RaisePropertyChanged(nameof(RecentMemberItemModel.IsLocked)); } }

        public bool IsAvailable { get { return mIsAvailable; } set { mIsAvailable = value; RaisePropertyChanged(nameof(RecentMemberItemModel.IsAvailable)); } }

        public bool PriorityCompare { get; set; }

        #endregion Properties

        #region IComparable Members

        public int CompareTo(object obj)
        {
            return Compare(obj as RecentMemberItemModel);
        }

        public int CompareTo(RecentMemberItemModel other)
        {
            return Compare(other);
        }
        protected virtual int Compare(RecentMemberItemModel other)
        {
            // An entry without a Member compares equal to everything.
            if (other == null || Member == null || other.Member == null)
            {
                return 0;
            }

            if (PriorityCompare && !other.PriorityCompare)
            {
                return -1;
            }

            if (!PriorityCompare && other.PriorityCompare)
            {
                return 1;
            }

            return string.Compare(DisplayName, other.DisplayName, StringComparison.OrdinalIgnoreCase);
        }

        #endregion IComparable Members
    }
}
