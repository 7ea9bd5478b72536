/*
 * Extends IMessageService with confirmation prompts built from a sequence of MessageButtonInfo,
 * with an optional header and owner Window.
 */
using System.Collections.Generic;
using System.Windows;
using Torrovio.Core.Shared.Models;
using Torrovio.Shared;

namespace Torrovio.Core.Shared.Services
{
    public interface IEnhancedMessageService : IMessageService
    {
        /// <summary>
        /// Returns an int rather than a bool, so a prompt can offer more than two choices.
        /// </summary>
        int ShowMessageConfirmation(string message, IEnumerable<MessageButtonInfo> buttonInfos);
        int ShowMessageConfirmation(string header, string message, IEnumerable<MessageButtonInfo> buttonInfos);
        int ShowMessageConfirmation(Window owner, string message, IEnumerable<MessageButtonInfo> buttonInfos);
        int ShowMessageConfirmation(Window owner, string header, string message, IEnumerable<MessageButtonInfo> buttonInfos);
    }
}
