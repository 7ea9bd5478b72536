/*
 * Classifies evaluation fittings by where their value comes from. Each member's Description
 * attribute holds its display label.
 */
using System.ComponentModel;

namespace RaltaRix.Automation.Design.Debugging
{
    public enum EvaluationFittingType
    {
        [Description("Property")]
        Property,
        /// <summary>
        /// Several members share the Parameter label, so the label alone cannot tell method, entry,
        /// exit, label and jump parameters apart.
        /// </summary>
        [Description("Parameter")]
        MethodParam,
        [Description("Result")]
        MethodResult,
        [Description("Event Argument")]
        EventArg,
        [Description("Parameter")]
        EntryPointParam,
        [Description("Parameter")]
        ExitPointParam,
        [Description("Parameter")]
        LabelParam,
        [Description("Parameter")]
        JumpParam
    }
}
