using System;
using Torrovio.Design.Models;

namespace Torrovio.Design.Services
{
    /// <summary>
    /// Project load eventargs
    /// </summary>
    public class ProjectAnalysisEventArgs : EventArgs
    {
        public AnalysisResult AnalysisResult { get; }

        /// <summary>
        /// Constructor for ProjectAnalysisEventArgs
        /// </summary>
        /// <param name="analysisResult"></param>
        public ProjectAnalysisEventArgs(AnalysisResult analysisResult)
        {
            // Rejecting null here means handlers can read AnalysisResult without checking it.
            AnalysisResult = analysisResult ?? throw new ArgumentNullException(nameof(analysisResult));
        }
    }
}
