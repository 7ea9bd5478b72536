/*
 * A disposable, cancelable unit of evaluation work that names an automation and the fittings to
 * evaluate. IFittingEvaluator.EvaluateFittings takes it as input.
 */
using RaltaRix.Design;
using System;
using System.Collections.Generic;

namespace RaltaRix.Automation.Design.Debugging
{
    public interface IEvaluationTaskInfo : IDisposable
    {
        ComponentIdentity AutomationId { get; }
        IEnumerable<IEvaluationFitting> Fittings { get; }
        void Cancel();
        void ThrowIfCancellationRequested();
    }
}
