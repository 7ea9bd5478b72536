/*
 * Computes default argument values for a method's non-out parameters: it asks
 * IAutomationTestHelper for each parameter type's default and returns the parameter names in a
 * parallel array of equal length.
 */
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Torrovio.Studio.Runtime.Services
{
    /// <summary>
    /// Registered as a singleton; its only state is the injected helper, so no data is carried
    /// between calls.
    /// </summary>
    [RaltaRix.Service(typeof(ITestInputStore), ServiceType.Singleton, SupportedContainers.StudioRuntime)]
    public class TestInputStore : ITestInputStore
    {
        private readonly IAutomationTestHelper mAutomationTestHelper;
        public TestInputStore(IAutomationTestHelper automationTestHelper)
        {
            mAutomationTestHelper = automationTestHelper;
        }

        /// <summary>
        /// For M(int a, out string b, ref C c) the result has two entries, with names [a, c]; ref
        /// parameters are kept because IsOut is false for them, and their default is asked for the
        /// by-ref type.
        /// </summary>
        public object[] GetDefaultInputValues(MethodInfo methodInfo, out string[] paramNames)
        {
            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            IList<object> inputs = new List<object>();
            IList<string> paramNamesList = new List<string>();

            foreach (ParameterInfo parameterInfo in methodInfo.GetParameters().Where(p => !p.IsOut))
            {
                inputs.Add(mAutomationTestHelper.GetDefaultValue(parameterInfo.ParameterType));
                paramNamesList.Add(parameterInfo.Name);
            }

            paramNames = paramNamesList.ToArray();
            return inputs.ToArray();
        }
    }
}
