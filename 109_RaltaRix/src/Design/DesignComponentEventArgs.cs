/*
 * Passes a design component to event handlers, along with an IsTypeInfo flag; the constructor
 * rejects a null component with ArgumentNullException.
 */
namespace RaltaRix.Design
{
    using System;

    public class DesignComponentEventArgs : EventArgs
    {
        public bool IsTypeInfo { get; }
public IDesignComponent DesignComponent { get; }
        public DesignComponentEventArgs(bool isTypeInfo, IDesignComponent designComponent)
        {
            IsTypeInfo = isTypeInfo;
            DesignComponent = designComponent ?? throw new System.ArgumentNullException("designComponent");
        }
    }
}
