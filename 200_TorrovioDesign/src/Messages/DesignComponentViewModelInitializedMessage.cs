/*
 * Message holding the container and design component for a view model's initialization; both are
 * required, and a null argument throws at construction.
 */
using System;
using JetBrains.Annotations;
using RaltaRix.Design;
#nullable enable

namespace Torrovio.Design.Messages
{    public class DesignComponentViewModelInitializedMessage(Shared.IDIContainer container, IDesignComponent designComponent)
    {
        public Shared.IDIContainer Container { get; private set; } = container ?? throw new ArgumentNullException(nameof(container));

        public IDesignComponent DesignComponent { get; private set; } = designComponent ?? throw new ArgumentNullException(nameof(designComponent));
    }
}
