/*
 * Describes where a step's output goes. OutputType picks a parameter or a variable, and
 * ParameterInfo or VariableInfo carries the target. Only OutputType notifies bindings of changes.
 */
using System;
using System.ComponentModel;
using Torrovio.Core.Shared.ViewModels;
namespace Torrovio.Recording.Models
{
    public enum OutputTypes
    {
        None,

        [Description("Output parameter")]
        Parameter,

        [Description("Variable")]
        Variable
    }

    public class OutputInfo : BindableBase
    {
        private OutputTypes mOutputTypes;

        public OutputInfo()
        {
            // Defaults to Parameter rather than the enum default None.
            OutputType = OutputTypes.Parameter;
        }

        public OutputTypes OutputType
        {
            get => mOutputTypes;
            set
            {
                mOutputTypes = value;
                RaisePropertyChanged(nameof(OutputType));
            }
        }

        public Type ValueType { get; set; }

        public OutputParameterInfo ParameterInfo { get; set; }

        public VariableInfo VariableInfo { get; set; }
    }
}
