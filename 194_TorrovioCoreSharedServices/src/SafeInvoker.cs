using System;
using System.Diagnostics;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Runs handlers and callbacks so that one that throws neither stops the others nor its caller: the exception
    /// is traced, and a function that threw counts as false.
    /// </summary>
    [Registration(RegistrationType.Singleton, typeof(ISafeInvoker))]
    public class SafeInvoker : ISafeInvoker
    {
        public void InvokeDelegate<T>(object sender, Delegate eventHandler, T argument) where T : EventArgs
        {
            if (eventHandler == null)
            {
                return;
            }

            foreach (var handler in eventHandler.GetInvocationList())
            {
                InvokeAction(() => handler.DynamicInvoke(sender, argument));
            }
        }

        public void InvokeAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Trace.TraceError(exception.ToString());
            }
        }

        public bool InvokeFunction(Func<bool> func)
        {
            try
            {
                return func();
            }
            catch (Exception exception)
            {
                Trace.TraceError(exception.ToString());
                return false;
            }
        }

        public bool InvokeFunction<T>(Func<T, bool> func, T argument)
        {
            return InvokeFunction(() => func(argument));
        }

        public bool InvokeFunction<T1, T2>(Func<T1, T2, bool> func, T1 argument1, T2 argument2)
        {
            return InvokeFunction(() => func(argument1, argument2));
        }

        public bool InvokeFunction<T1, T2, T3>(Func<T1, T2, T3, bool> func, T1 argument1, T2 argument2, T3 argument3)
        {
            return InvokeFunction(() => func(argument1, argument2, argument3));
        }
    }
}
