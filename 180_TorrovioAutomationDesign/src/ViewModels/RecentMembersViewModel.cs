using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using RaltaRix.Design;
using RaltaRix.Reflection;
using Torrovio.Automation.Design.Models;
using Torrovio.Automation.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Services;

namespace Torrovio.Automation.Design.ViewModels
{
    /// <summary>
    /// The view model of RecentMembersWindow: opened with (name, instance or type, automation id, members shown checked)
    /// (AutomationUIBridge.PromptUserForMemberSelect), it lists the public members of the instance or type, the recently
    /// used first; its Result holds the checked properties, or else the member selected, and these become the most
    /// recent members of the type. Cancelled, the Result is null.
    /// </summary>
    public class RecentMembersViewModel : BindableBase, IDialogResultProvider<MemberSelection>, IDialogInitializer
    {
        private readonly IMemberService mMemberService;
        private readonly IRecentMemberPrioritizationService mPrioritizationService;
        private readonly IRecentMemberService mRecentMemberService;
        private readonly IReflectorService mReflectorService;
        private object mInstanceOrType;
        private string mName;
        private bool mCloseWindow;
        private RecentMemberItemModel mSelectedItem;

        public RecentMembersViewModel(ICommandFactory commandFactory, IMemberService memberService, IRecentMemberPrioritizationService prioritizationService,
            IRecentMemberService recentMemberService, IReflectorService reflectorService)
        {
            mMemberService = memberService;
            mPrioritizationService = prioritizationService;
            mRecentMemberService = recentMemberService;
            mReflectorService = reflectorService;
            OkCommand = commandFactory.CreateCommand(OkExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        public string Name
        {
            get => mName;
            private set => SetProperty(ref mName, value);
        }

        public List<RecentMemberItemModel> Members { get; private set; }

        public RecentMemberItemModel SelectedItem
        {
            get => mSelectedItem;
            set => SetProperty(ref mSelectedItem, value);
        }

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public MemberSelection Result { get; private set; }

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public void InitializeDialog(object arguments = null)
        {
            if (!(arguments is ValueTuple<string, object, ComponentIdentity, MemberInfo[]> args) || args.Item2 == null)
            {
                throw new ArgumentException($"Expected ({typeof(string)}, instance or type, {typeof(ComponentIdentity)}, {typeof(MemberInfo[])}).", nameof(arguments));
            }

            Name = args.Item1;
            mInstanceOrType = args.Item2;
            var recent = mPrioritizationService.GetPrioritizedMembers(mInstanceOrType).ToList();
            var checkedMembers = args.Item4 ?? Array.Empty<MemberInfo>();
            const MemberFlags flags = MemberFlags.Static | MemberFlags.Instance | MemberFlags.Public;
            var methods = mMemberService.GetMethods(mInstanceOrType, flags).ToList();
            var members = mMemberService.GetProperties(mInstanceOrType, flags, PropertyFlags.None).Cast<MemberInfo>()
                .Concat(methods).Concat(mMemberService.GetEvents(mInstanceOrType, flags));

            Members = members.Select(m =>
            {
                RecentMemberItemModel item = m switch
                {
                    PropertyInfo _ => new RecentPropertyItemModel { IsChecked = checkedMembers.Contains(m) },
                    MethodInfo _ => new RecentMethodItemModel { IsUniqueName = methods.Count(o => o.Name == m.Name) == 1 },
                    _ => new RecentMemberItemModel()
                };
                item.Member = m;
                item.IsAvailable = true;
                item.PriorityCompare = recent.Contains(m);
                return item;
            }).OrderBy(m => m).ToList();
            RaisePropertyChanged(nameof(Members));
        }

        protected internal void OkExecute(object parameter)
        {
            var selected = Members.OfType<RecentPropertyItemModel>().Where(p => p.IsChecked).Select(p => p.Member).ToList();
            if (selected.Count == 0 && SelectedItem != null)
            {
                selected.Add(SelectedItem.Member);
            }

            if (selected.Count == 0)
            {
                return;
            }

            var type = mReflectorService.GetTypeFromInstance(mInstanceOrType);
            selected.ForEach(m => mRecentMemberService.SetMostRecentMember(type, m));
            Result = new MemberSelection { SelectedMembers = selected };
            CloseWindow = true;
        }

        protected internal void CancelExecute(object parameter)
        {
            Result = null;
            CloseWindow = true;
        }
    }
}
