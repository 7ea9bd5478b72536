using System;
using System.Collections.Concurrent;
using System.Reflection;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ComponentServices
{
    public interface IScopedExecutionEvaluatorCache
    {
        bool TryGetCanExecute(string automationId, Type instanceType, object instance, MemberInfo memberInfo, out bool canExecute);
        void SetCanExecute(string automationId, Type instanceType, object instance, MemberInfo memberInfo, bool canExecute);
        void Dispose();
    }
}
