/*
 * Message carrying a design component. The constructor throws ArgumentNullException on null, so
 * receivers can read DesignComponent without a null check.
 */
using System;
using RaltaRix.Design;

namespace Torrovio.Design.Messages
{
    public class ContainerDesignerViewModelInitializedMessage
    {
        public ContainerDesignerViewModelInitializedMessage(IDesignComponent designComponent)
        {
            if (designComponent == null)
                throw new ArgumentNullException(nameof(designComponent));

            DesignComponent = designComponent;
        }

        public IDesignComponent DesignComponent { get; }
    }
}
