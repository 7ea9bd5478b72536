/*
 * Carries the result of an evaluation while the debugger is paused: its state, value, description
 * and type, any exception or details, and the paused link.
 */
namespace RaltaRix.Automation.Design.Debugging
{ 
    using RaltaRix.Automation.Debugging;
    using System;

    public class EvaluationResult
    {
        public IEvaluationFitting Fitting { get; set; }
        public EvaluationState State { get; set; }
        public object Value { get; set; }
        public string ValueDescription { get; set; }
        public Type DataType { get; set; }
        public Exception Exception { get; set; }
        public string Details { get; set; }
        public LinkInfo PausedLink { get; set; }
    }
}
