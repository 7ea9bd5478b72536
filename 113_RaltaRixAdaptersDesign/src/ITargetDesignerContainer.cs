using System;
using System.ComponentModel;
using RaltaRix.Adapters;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   A <see cref="IContainer">container</see> that can contain 
    ///   <see cref="IComponent">IComponents</see>.  Useful in the design-time
    ///   of an RaltaRix Adapter.
    /// </summary>
    public interface ITargetDesignerContainer : ITargetContainer, IContainer, IServiceProvider {
        /// <summary>
        ///   Adds a <see cref="ITargetDesigner">designer</see> substitute.
        /// </summary>
        /// <param name="target"> The <see cref="ITarget"/> involved in the substitution. </param>
        /// <param name="designer"> The <see cref="ITargetDesigner"/> associated to the <see cref="ITarget"/> </param>
        void AddDesignerSubstitute(ITarget target, ITargetDesigner designer);
        /// <summary>
        /// GetDesigner and GetOriginalDesigner can differ only while a substitute added by
        /// AddDesignerSubstitute is in place for the target. IsSubstituted tells which case
        /// applies, and RemoveDesignerSubstitute ends the substitution.
        /// </summary>
        ITargetDesigner GetDesigner(ITarget target);
        ITargetDesigner GetOriginalDesigner(ITarget target);
        bool IsSubstituted(ITarget target);
        /// <summary>
        ///   Removes a <see cref="ITarget">target</see>'s associated <see cref="ITargetDesigner">designer</see>
        ///   that exists when the target's  <see cref="IUniqueNameComponent">name</see> is changed.
        /// </summary>
        /// <param name="target"> The substituted <see cref="ITarget"/>. </param>
        void RemoveDesignerSubstitute(ITarget target);

        /// <summary>
        /// Replaces a <see cref="ITarget"/> that represents an original target  with one which is the specified type.
        /// This method is usually used as a lifecycle mechanism by the designer to convert a base <see cref="Target"/> (i.e. <see cref="IWebOrVirtualTargetDesigner"/> into one of a more specific type (<see cref="ITextMatchRuleTargetDesigner"/>)
        /// </summary>
        /// <param name="targetClass">The target class.</param>
        /// <param name="originalTarget">The original target.</param>
        ITarget ReplaceTarget(Type targetClass, ITarget originalTarget);
    }
}
