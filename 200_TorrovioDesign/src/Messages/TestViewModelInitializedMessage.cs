/*
 * Message holding a test view model's arguments; null arguments throw.
 */
using System;
using JetBrains.Annotations;

namespace Torrovio.Design.Messages
{    public class TestViewModelInitializedMessage(object arguments)
    {
        public object Arguments { get; private set; } = arguments ?? throw new ArgumentNullException(nameof(arguments));
    }
}
