using System;

namespace RaltaRix.ComponentModel
{
    /// <summary>
    /// Marks a parameter type whose value is bound to a control; the automation designer
    /// then edits it through that control and clears its default value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = true)]
    public sealed class ControlBoundParameterAttribute : Attribute
    {
    }
}
