/*
 * Progress bar target with a read-only Minimum and Maximum and a settable integer value that
 * raises ValueChanged.
 */
using System;

namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("Progress Bar")]
    public interface IProgressBarTarget : IControlTarget
    {
        int Minimum { get; }
        int Maximum { get; }
        int ValueAsInt { get; set;}

        event EventHandler ValueChanged;
    }
}
