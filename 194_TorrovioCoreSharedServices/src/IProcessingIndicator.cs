/*
 * Declares a busy indicator with ShowIndicator and ClearIndicator events, Show and Clear calls
 * with optional blocking or forcing flags, ShowAndClear wrapped around an Action, and grouping.
 */
using System;

namespace Torrovio.Core.Shared.Services
{
    public delegate void IndicatorEventHandler(object sender, IndicatorEventArgs args);

    public interface IProcessingIndicator
    {
        event IndicatorEventHandler ShowIndicator;
        event ClearIndicatorEventHandler ClearIndicator;

        void Show(string message);
        void Show(string message, bool blocking);

        void ShowAndClear(string message, Action action);
        void ShowAndClear(string message, Action action, bool blocking);

        void Clear();
        void Clear(bool forceClear);

        /// <summary>
        /// The string returned here is the id the caller passes back to EndGroup.
        /// </summary>
        string BeginGroup();
        void EndGroup(string groupId);
    }
}
