/*
 * Holds the display state of one evaluation fitting for data binding: its name, type, value,
 * method descriptor, editability, sensitivity, and the connectable and part it belongs to. Only
 * Value and MethodDescriptor raise change notifications from their setters. EvaluationState is a
 * plain auto-property, so code that changes it must then call NotifyEvaluationChange for bound
 * views to refresh. EvaluationMessage and IsEvaluated store nothing and are recomputed from
 * EvaluationState on every read.
 */
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared;
using RaltaRix;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Design;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Studio.Debugging.Models
{
    /// <summary>
    /// Display model for an evaluation fitting.
    /// </summary>
    public class BaseFittingModel : ModelBindableBase
    {
        #region Member Variables

        private IMethodDescriptor mMethodDescriptor;
        private object mValue;
        #endregion

        /// <summary>
        /// Gets or sets the evaluation state of the fitting.
        /// </summary>
        public EvaluationState EvaluationState { get; set; }

        /// <summary>
        /// Gets the evaluation message.
        /// </summary>
        public string EvaluationMessage
        {
            get
            {
                // Each known state maps to fixed user-facing text, and None reads as still in
                // progress. Any other enum value reaches the default branch and shows the enum's
                // own ToString text.
                switch (EvaluationState)
                {
                    case EvaluationState.None:
                        return "Evaluating...";
                    case EvaluationState.NotExecuted:
                        return "This connection block has not been executed. The system must execute the block to evaluate the values.";
                    case EvaluationState.Error:
                        return "The system found an error when it evaluated this value.";
                    case EvaluationState.ControlNotCreated:
                        return "Control has not been created.";
                    case EvaluationState.Evaluated:
                        return "Evaluated.";
                    default:
                        return EvaluationState.ToString();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the fitting is evaluated.
        /// </summary>
        public bool IsEvaluated
        {
            // Only Evaluated gives true. None, NotExecuted, Error and ControlNotCreated all give
            // false.
            get { return EvaluationState == EvaluationState.Evaluated; }
        }

        /// <summary>
        /// Gets or sets the name of the fitting.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the fitting value.
        /// </summary>
        public object Value
        {
            get { return mValue; }
            set
            {
                // There is no equality check, so assigning the same value again still raises
                // PropertyChanged.
                mValue = value;
                RaisePropertyChanged(nameof(Value));
            }
        }

        /// <summary>
        /// Gets or sets the fitting type.
        /// </summary>
        public Type Type { get; set; }

        /// <summary>
        /// Gets or sets the fitting method descriptor.
        /// </summary>
        public IMethodDescriptor MethodDescriptor
        {
            get => mMethodDescriptor;
            set
            {
                // Like Value, this notifies on every assignment, including a repeated one.
                mMethodDescriptor = value;
                RaisePropertyChanged(nameof(MethodDescriptor));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a user can edit value.
        /// </summary>
        public bool IsEditable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the fitting contains sensitive information.
        /// </summary>
        public bool IsSensitive { get; set; }

        /// <summary>
        /// Gets or sets the ID of the connectable that exposes the element corresponding to the fitting.
        /// </summary>
        public ComponentIdentity ConnectableId { get; set; }

        /// <summary>
        /// Gets or sets the ID of the part that exposes the element corresponding to the fitting.
        /// </summary>
        public int PartId { get; set; }

        /// <summary>
        /// Notifies bindings of the various value changes during evaluation.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void NotifyEvaluationChange()
        {
            // EvaluationState is raised first, then the two properties derived from it. None of
            // the three raises anything on its own, so skipping this call leaves bound views
            // showing the old state.
            RaisePropertyChanged(nameof(EvaluationState));
            RaisePropertyChanged(nameof(EvaluationMessage)); 
            RaisePropertyChanged(nameof(IsEvaluated));
        }
    }


}
