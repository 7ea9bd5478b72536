/*
 * One fitting that can be evaluated during debugging. It knows its automator, host, input and
 * output links, member names, data type and owning evaluation block, and it carries its evaluation
 * state and result. Its work is driven through BeginEvaluation, DisplayEvaluation and
 * EndEvaluation.
 */
using RaltaRix.Automation.Design.ConnectionBlocks;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace RaltaRix.Automation.Design.Debugging
{
    public interface IEvaluationFitting
    {
        IAutomator Automator { get; }
        IConnectableHost ConnectableHost { get; }
        IEnumerable<IAutomationLink> InputLinks { get; }
        IEnumerable<IAutomationLink> OutputLinks { get; }
        string EvaluationMemberName { get; }
        string DefaultMemberName { get; }
        string DisplayName { get; }
        bool HasInPort { get; }
        bool HasOutPort { get; }        
        /// <summary>
        /// CanEvaluate relates to IsSensitive through IConnectionBlock.WillExecute: a required
        /// fitting that cannot be evaluated makes its block's WillExecute false.
        /// </summary>
        bool CanEvaluate { get; }
        Type EvaluationDataType { get; }
        IEvaluationBlock EvaluationBlock { get; }
        EvaluationFittingType EvaluationFittingType { get; }
        EvaluationState EvaluationState { get; }
        EvaluationResult EvaluationResult { get; }
        /// <summary>
        /// Represents whether or not the eval fitting is required to be evaluatable to release the next continuation in the automation.
        /// </summary>
        bool IsSensitive { get; }
        PropertyInfo EvaluationMemberInfo { get; }
        void BeginEvaluation();
        void DisplayEvaluation(EvaluationResult evalResult);
        /// <summary>
        /// debugStopped tells the fitting whether evaluation is ending because debugging stopped.
        /// </summary>
        void EndEvaluation(bool debugStopped);  
        void RefreshEvaluationAppearance();      
    }
}
