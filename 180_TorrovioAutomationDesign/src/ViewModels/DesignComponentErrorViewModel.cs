using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using RaltaRix.Design;
using Torrovio.Automation.Design.Models;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Automation.Design.ViewModels
{
    /// <summary>
    /// The view model of DesignComponentErrorWindow: opened with (design component name, its errors as
    /// (component id, message, type)) (AutomationUIBridge.ShowComponentErrors), it lists the errors by component;
    /// its Result is true once the user has seen them (OK).
    /// </summary>
    public class DesignComponentErrorViewModel : BindableBase, IDialogResultProvider<bool>, IDialogInitializer
    {
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IComponentInfoService mComponentInfoService;
        private bool mCloseWindow;

        public DesignComponentErrorViewModel(ICommandFactory commandFactory, IComponentDictionaryService componentDictionaryService, IComponentInfoService componentInfoService)
        {
            mComponentDictionaryService = componentDictionaryService;
            mComponentInfoService = componentInfoService;
            OkCommand = commandFactory.CreateCommand(p => { Result = true; CloseWindow = true; });
        }

        public string DesignComponentName { get; private set; }

        public List<DesignComponentErrorModel> Errors { get; private set; }

        public ICommand OkCommand { get; }

        public bool Result { get; private set; }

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
            if (!(arguments is ValueTuple<string, (ComponentIdentity, string, string)[]> args) || args.Item2 == null)
            {
                throw new ArgumentException($"Expected ({typeof(string)}, (component id, message, type)[]).", nameof(arguments));
            }

            DesignComponentName = args.Item1;
            Errors = args.Item2.Select(e => new DesignComponentErrorModel
            {
                ComponentName = !ComponentIdentity.IsNullOrEmpty(e.Item1) && mComponentDictionaryService.TryGet(e.Item1, out var component)
                    && mComponentInfoService.TryGetName(component, out var name) ? name : null,
                UniqueId = e.Item1,
                ErrorMessage = e.Item2,
                ErrorType = e.Item3
            }).OrderBy(e => e.ComponentName, StringComparer.OrdinalIgnoreCase).ToList();
            RaisePropertyChanged(string.Empty);
        }
    }
}
