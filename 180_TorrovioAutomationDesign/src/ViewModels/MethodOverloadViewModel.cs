using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Torrovio.Automation.Design.Models;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Automation.Design.ViewModels
{
    /// <summary>
    /// The view model of MethodOverloadWindow: opened with { overloads, the overload selected first } (AutomationUIBridge),
    /// its Result is the overload chosen, null when cancelled.
    /// </summary>
    public class MethodOverloadViewModel : BindableBase, IDialogResultProvider<MethodBase>, IDialogInitializer
    {
        private bool mCloseWindow;

        public MethodOverloadViewModel(ICommandFactory commandFactory)
        {
            OkCommand = commandFactory.CreateCommand(OkExecute);
            CancelCommand = commandFactory.CreateCommand(CancelExecute);
        }

        public ObservableCollection<MethodOverloadItemModel> Overloads { get; } = new ObservableCollection<MethodOverloadItemModel>();

        public ICommand OkCommand { get; }

        public ICommand CancelCommand { get; }

        public MethodBase Result { get; private set; }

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
            if (!(arguments is object[] args) || args.Length != 2 || !(args[0] is MemberInfo[] overloads))
            {
                throw new ArgumentException($"Expected {{ {typeof(MemberInfo[])}, {typeof(MemberInfo)} }}.", nameof(arguments));
            }

            foreach (var method in overloads.OfType<MethodBase>())
            {
                var parameters = method.GetParameters().Select(p => p.ParameterType.Name + " " + p.Name);
                Overloads.Add(new MethodOverloadItemModel
                {
                    MethodBase = method,
                    SignatureText = $"{method.Name}({string.Join(", ", parameters)})",
                    Selected = method.Equals(args[1])
                });
            }
        }

        protected internal void OkExecute(object parameter)
        {
            Result = Overloads.FirstOrDefault(o => o.Selected)?.MethodBase;
            CloseWindow = Result != null;
        }

        protected internal void CancelExecute(object parameter)
        {
            Result = null;
            CloseWindow = true;
        }
    }
}
