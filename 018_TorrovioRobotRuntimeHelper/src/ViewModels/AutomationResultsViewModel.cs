using System;
using System.Collections.Generic;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.RobotRuntimeHelper.Models;

namespace Torrovio.RobotRuntimeHelper.ViewModels
{
    /// <summary>
    /// View model of the results dialog shown after the helper ran an automation: the automation's
    /// name, its parameters with the values they came back with, the exit point the run ended at and
    /// the exception of a failed run.
    /// </summary>
    [Service(typeof(AutomationResultsViewModel), ServiceType.Transient, SupportedContainers.Production)]
    public class AutomationResultsViewModel : BindableBase
    {
        private string mAutomationName;
        private List<ParameterModel> mParameters = new List<ParameterModel>();
        private string mExitPointName;
        private Exception mException;

        public string AutomationName
        {
            get => mAutomationName;
            private set => SetProperty(ref mAutomationName, value);
        }

        public List<ParameterModel> Parameters
        {
            get => mParameters;
            private set => SetProperty(ref mParameters, value);
        }

        public string ExitPointName
        {
            get => mExitPointName;
            private set => SetProperty(ref mExitPointName, value);
        }

        public Exception Exception
        {
            get => mException;
            private set => SetProperty(ref mException, value);
        }

        /// <summary>
        /// Fills the dialog with the outcome of one run.
        /// </summary>
        public void InitializeDialog(string automationName, List<ParameterModel> parameters, string exitPointName, Exception exception)
        {
            AutomationName = automationName;
            Parameters = parameters ?? new List<ParameterModel>();
            ExitPointName = exitPointName;
            Exception = exception;
        }
    }
}
