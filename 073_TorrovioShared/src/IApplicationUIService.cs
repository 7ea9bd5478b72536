/*
 * Contract for refreshing the user interface, optionally synchronously, at a UIPriority, or
 * through an action that receives the given argument array.
 */
using System;

namespace Torrovio.Shared
{
    public interface IApplicationUIService
    {
        void UpdateUI();
        void UpdateUI(UIPriority priority);
        void UpdateUI(bool synchronously);
        void UpdateUI(bool synchronously, UIPriority priority);
        void UpdateUI(bool synchronously, UIPriority priority, Action<object[]> action, params object[] args);
    }
}
