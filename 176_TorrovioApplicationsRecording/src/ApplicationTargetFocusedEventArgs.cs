/*
 * Defines the data passed with a target-focused notification during recording: the application
 * being recorded and details of the focused target, both fixed at construction. A small static
 * class alongside it exposes two trace category strings, read from TraceCategory, for tagging log
 * output about recording and adapters.
 */
using System;
using RaltaRix.Diagnostics;
using Torrovio.Applications.Recording.Models;
using Torrovio.Applications.Recording.Services;

namespace Torrovio.Applications.Recording
{
    /// <summary>
    /// Event continuing information for TargetFocused event fired by each recording implementation of ApplicationRecordingStrategyBase
    /// </summary>
    public class ApplicationTargetFocusedEventArgs : EventArgs
    {
        /// <summary>
        /// A reference to the Application instance being recorded. When the
        /// recording ends, this reference must be released for garbage
        /// collection, otherwise it cannot release the "current" instance
        /// </summary>
        public IRecordableAdapterApplication Application { get; }

        /// <summary>
        /// Details about the target that has focus
        /// </summary>
        public TargetData TargetData { get; }

        /// <summary>
        /// Providers an instance of
        /// <see cref="ApplicationTargetFocusedEventArgs"/>
        /// </summary>
        /// <param name="application">A reference to the 
        /// <see cref="Torrovio.Applications.Recording.Services.IRecordableAdapterApplication"/>
        /// instance being recorded</param>
        /// <param name="targetData">Details about the target that has focus</param>
        public ApplicationTargetFocusedEventArgs(IRecordableAdapterApplication application,
            TargetData targetData)
        {
            // Both arguments are checked before either property is used, so a handler receiving
            // these args can rely on Application and TargetData never being null. Passing null for
            // either throws ArgumentNullException naming that parameter.
            Application = application ?? throw new ArgumentNullException(nameof(application));
            // This check runs second, so when both arguments are null the exception names
            // application.
            TargetData = targetData ?? throw new ArgumentNullException(nameof(targetData));
        }
    }

    /// <summary>
    /// Constant properties for use with the ILogger service.
    /// </summary>
    public static class IntegrationLoggerConsts
    {
        /// <summary>
        /// The trace category for recording
        /// </summary>
        public static readonly string RECORDING = TraceCategory.RECORDING;

        /// <summary>
        /// The trace category for adapters
        /// </summary>
        public static readonly string APPLICATION = TraceCategory.ADAPTERS;
    }
}
