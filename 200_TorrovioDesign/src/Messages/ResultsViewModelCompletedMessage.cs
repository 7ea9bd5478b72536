/*
 * Message holding a completed test result; a null result throws at construction.
 */
using System;
using JetBrains.Annotations;
using Torrovio.RaltaRix.Models;
#nullable enable

namespace Torrovio.Design.Messages
{    public class ResultsViewModelCompletedMessage(TestResult result)
    {
        public TestResult Result { get; private set; } = result ?? throw new ArgumentNullException(nameof(result));
    }
}
