/*
 * Message pairing an automation id with a test dialog result; a null or empty id, or a null
 * result, throws at construction.
 */
using System;
using RaltaRix.Design;
using Torrovio.Design.Models;
#nullable enable

namespace Torrovio.Design.Messages
{    public class TestViewModelCompletedMessage(ComponentIdentity automationId, TestDialogResult result)
    {
        public ComponentIdentity AutomationId { get; } = ComponentIdentity.IsNullOrEmpty(automationId) ? throw new ArgumentNullException(nameof(automationId)) : automationId;

        public TestDialogResult Result { get; private set; } = result ?? throw new ArgumentNullException(nameof(result));
    }
}
