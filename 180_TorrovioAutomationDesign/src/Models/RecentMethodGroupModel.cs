/*
 * Groups overloads under one recent-member entry; its label appends the item count, so "Click"
 * with three items shows "Click (3)", and that label also drives the inherited sort.
 */
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.Automation.Design.Models
{
    public class RecentMethodGroupModel : RecentMemberItemModel
    {
        #region Properties

        public override string DisplayName => $"{base.DisplayName} ({Items.Count})";

        public SortedObservableCollection<RecentMemberItemModel> Items { get; } = new SortedObservableCollection<RecentMemberItemModel>();

        #endregion Properties
    }
}
