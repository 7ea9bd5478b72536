/*
 * Describes one automation parameter: its type, whether it is sensitive, its direction, an untyped
 * input control, optional result text and a tag, plus a text label for the direction.
 */
using System;
using RaltaRix.Automation;

namespace Torrovio.RobotRuntimeHelper.Models
{
    public class ParameterModel
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public bool IsSensitive { get; set; }
        /// <summary>
        /// Typed as object so any kind of control can be stored, and callers must cast it.
        /// </summary>
        public object? ValueControl { get; set; } 
        public string? ResultValue { get; set; }
        /// <summary>
        /// A null, empty or whitespace-only result counts as no result.
        /// </summary>
        public bool HasResultValue => !string.IsNullOrWhiteSpace(ResultValue?.ToString());
        public AutomationParameterMode ParameterMode { get; set; }
        public string ParameterModeDescription {
            get
            {
                // Any value outside the three named modes yields an empty label.
                switch (ParameterMode) 
                {
                    case AutomationParameterMode.Input:
                        return "Input";
                    case AutomationParameterMode.Output:
                        return "Output";
                    case AutomationParameterMode.ReturnValue:
                        return "Return Value";
                    default:
                        return string.Empty;
                }
            }
        }

        public object? Tag { get; set; }    
    }

    public enum AutomationParameterMode
    {
        Input,
        Output,
        ReturnValue
    }
}
