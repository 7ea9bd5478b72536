/*
 * Message holding a designer view model's id; a null or empty id throws.
 */
using System;
using JetBrains.Annotations;

namespace Torrovio.Design.Messages
{    public class DesignerViewModelDisposedMessage(string id)
    {
        public string Id { get; private set; } = string.IsNullOrEmpty(id) ? throw new ArgumentNullException(nameof(id)) : id;
    }
}
