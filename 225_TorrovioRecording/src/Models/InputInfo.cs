/*
 * Describes where a recorded step's input value comes from. InputType picks the kind of source,
 * and the matching property carries the details: ParameterInfo, InputValue, SelectedTarget or
 * VariableInputInfo. Only InputType raises a change notification; the other members are plain
 * auto-properties or a field.
 */
using System;
using System.Collections.Generic;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Recording.Shared;

namespace Torrovio.Recording.Models
{
    /// <summary>
    /// The Description attributes hold display text for each source kind; None has no attribute.
    /// </summary>
    public enum InputTypes
    {
        None,

        [System.ComponentModel.Description("Constant")]
        Static,

        [System.ComponentModel.Description("Input parameter")]
        Parameter,

        [System.ComponentModel.Description("Application")]
        Control,

        [System.ComponentModel.Description("Variable")]
        Variable
    }

    public class InputInfo : BindableBase
    {
        private InputTypes mInputTypes;

        /// <summary>
        /// A public mutable field rather than a property, so replacing the list raises no change
        /// notification.
        /// </summary>
        public List<TargetInfo> MatchingTargets = new List<TargetInfo>();

        public InputInfo()
        {
            // New inputs start as Parameter rather than None, which is the enum default.
            InputType = InputTypes.Parameter;
        }

        public InputTypes InputType
        {
            get => mInputTypes;
            set
            {
                mInputTypes = value;
                RaisePropertyChanged(nameof(InputType));
            }
        }

        public Type ValueType { get; set; }

        public InputParameterInfo ParameterInfo { get; set; }

        public object InputValue { get; set; }

        public TargetInfo SelectedTarget { get; set; }

        public VariableInfo VariableInputInfo { get; set; }
    }
}
