/*
 * A match rule is a component. Initialize receives a control and a target, IsMatch tests one
 * target, AllowMatchRule decides whether the rule applies to a control and target pair, and
 * CanDelete reports whether the rule may be removed.
 */
using System.ComponentModel;

namespace RaltaRix.Adapters
{
    public interface IMatchRule : IComponent
    {
        IMatchControl Control { get; set; }
        bool CanDelete { get; }
        void Initialize(IControl control, ITarget target);

        /// <summary>
        /// Evaluates whether a <see cref="ITarget"/> matches this <see cref="IMatchRule"/>
        /// </summary>
        /// <param name="target"><see cref="ITarget"/> being evaluated against this <see cref="IMatchRule"/></param>
        bool IsMatch(ITarget target);
        bool AllowMatchRule(IControl control, ITarget target);
        /// <summary>
        /// Returns the value of a field named by string, typed as the caller's type argument.
        /// </summary>
        T GetValue<T>(string field);
    }
}
