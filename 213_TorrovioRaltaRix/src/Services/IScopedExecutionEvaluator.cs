/*
 * Declares a check of whether a member of an automation instance may execute.
 */
using System;

namespace Torrovio.RaltaRix.Services
{
    public interface IScopedExecutionEvaluator
    {
        bool CanExecute( string automationId, Type instanceType, object instance,
            System.Reflection.MemberInfo memberInfo);
    }
}
