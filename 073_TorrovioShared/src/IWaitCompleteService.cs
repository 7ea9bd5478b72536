/*
 * Contract for waiting on a named completion. The initialization action receives the name and a
 * controller that can complete or cancel the wait.
 */
using System;

namespace Torrovio.Shared
{
    public interface IWaitCompleteService
    {
        bool WaitForCompletionUI(string name, Action<string, IWaitCompleteController> initializationAction, Action waitAction);

        bool WaitForCompletion(string name, Action<string, IWaitCompleteController> initializationAction, Action waitAction);
    }
}
