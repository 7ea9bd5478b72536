/*
 * Declares wrappers that run a delegate, an Action, or a bool-returning Func taking up to three
 * arguments. The EventArgs-constrained form raises an event handler with its sender and argument.
 */
using System;

namespace Torrovio.Core.Shared.Services
{
    public interface ISafeInvoker
    {
        void InvokeDelegate<T>(object sender, Delegate eventHandler, T argument) where T : EventArgs;
        void InvokeAction(Action action);
        bool InvokeFunction(Func<bool> func);
        bool InvokeFunction<T>(Func<T, bool> func, T argument);
        bool InvokeFunction<T1, T2>(Func<T1, T2, bool> func, T1 argument1, T2 argument2);
        bool InvokeFunction<T1, T2, T3>(Func<T1, T2, T3, bool> func, T1 argument1, T2 argument2, T3 argument3);
    }
}
