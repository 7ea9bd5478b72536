using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Scripting.Design.Models;
using Torrovio.Scripting.Services;

namespace Torrovio.Scripting.Design.Services
{
    /// <summary>
    /// The compiler errors a script code designer shows under its editor (the <see cref="UI.Views.CompilerErrorsView"/>
    /// of its ScriptCodeView binds this): one a designer, taken from the designer's container when it opens.
    /// </summary>
    [Service(typeof(ICompilerErrorsUIService), ServiceType.Transient, SupportedContainers.Studio)]
    public class CompilerErrorsUIService : BindableBase, ICompilerErrorsUIService
    {
        private bool mIsVisible;

        /// <summary>
        /// The errors and warnings of the last validation.
        /// </summary>
        public ObservableCollection<ErrorMessage> Errors { get; } = new ObservableCollection<ErrorMessage>();

        /// <summary>
        /// Whether the errors are shown.
        /// </summary>
        public bool IsVisible
        {
            get => mIsVisible;
            set => SetProperty(ref mIsVisible, value);
        }

        public void ShowErrors(IEnumerable<IDiagnosticInfo> infos)
        {
            ClearErrors();
            foreach (var info in infos)
            {
                Errors.Add(new ErrorMessage(info));
            }

            Show();
        }

        public void Show()
        {
            IsVisible = true;
        }

        public void Hide(bool clear = false)
        {
            IsVisible = false;
            if (clear)
            {
                ClearErrors();
            }
        }

        public void ClearErrors()
        {
            Errors.Clear();
        }
    }
}
