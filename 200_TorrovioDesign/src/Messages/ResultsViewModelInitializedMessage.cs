/*
 * Message holding a results view model's arguments; null arguments throw.
 */
using System;
using JetBrains.Annotations;

namespace Torrovio.Design.Messages
{    public class ResultsViewModelInitializedMessage(object arguments)
    {
        public object Arguments { get; private set; } = arguments ?? throw new ArgumentNullException(nameof(arguments));
    }
}
