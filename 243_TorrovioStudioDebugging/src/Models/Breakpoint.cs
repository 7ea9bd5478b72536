using RaltaRix.Automation.Debugging;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Studio.Debugging.Models
{
    /// <summary>
    /// A breakpoint as the breakpoints list shows it: the automation's name and the breakpoint's info.
    /// The block and component names are kept in the info (the breakpoint service saves it).
    /// </summary>
    public class Breakpoint : BindableBase
    {
        private string mAutomationName;
        private bool mEnabled;

        public Breakpoint(string automationName, BreakpointInfo info)
        {
            mAutomationName = automationName;
            Info = info;
            mEnabled = info.Enabled;
        }

        public BreakpointInfo Info { get; }

        public string AutomationName
        {
            get => mAutomationName;
            set => SetProperty(ref mAutomationName, value);
        }

        /// <summary>
        /// Whether the breakpoint shows as enabled (toggled in the list, then set in the breakpoint service).
        /// </summary>
        public bool Enabled
        {
            get => mEnabled;
            set => SetProperty(ref mEnabled, value);
        }

        public string FromBlockName
        {
            get => Info.FromBlockName;
            set { Info.FromBlockName = value; RaisePropertyChanged(); }
        }

        public string ToBlockName
        {
            get => Info.ToBlockName;
            set { Info.ToBlockName = value; RaisePropertyChanged(); }
        }

        public string FromComponentName
        {
            get => Info.FromComponentName;
            set { Info.FromComponentName = value; RaisePropertyChanged(); }
        }

        public string ToComponentName
        {
            get => Info.ToComponentName;
            set { Info.ToComponentName = value; RaisePropertyChanged(); }
        }
    }
}
