/*
 * A fitting whose value can be edited. It reports whether it was edited, which type is edited and
 * its current value, and it can set a default value or reset its changes.
 */
using RaltaRix.Automation.Design.ConnectionBlocks;
using System;

namespace RaltaRix.Automation.Design
{
    public interface IEditableFittingBlock : IFittingBlock
    {
        bool Edited { get; }
        Type TypeToEdit { get; }
        object GetEditValue();
        void SetDefaultValue(object value);
        void ResetChanges();                
    }
}
