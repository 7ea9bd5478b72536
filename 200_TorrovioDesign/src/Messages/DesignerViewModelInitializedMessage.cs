/*
 * Message holding a container, an id and data for a designer view model; a null container or data,
 * or a null or empty id, throws ArgumentNullException.
 */
using System;
using JetBrains.Annotations;

namespace Torrovio.Design.Messages
{    public class DesignerViewModelInitializedMessage(Shared.IDIContainer container, string id, object data)
    {
        public Shared.IDIContainer Container { get; private set; } = container ?? throw new ArgumentNullException(nameof(container));

        public string Id { get; private set; } = string.IsNullOrEmpty(id) ? throw new ArgumentNullException(nameof(id)) : id;

        public object Data { get; private set; } = data ?? throw new ArgumentNullException(nameof(data));
    }
}
