/*
 * Declares how test data is built for an automation. Parameter values, a return value and an
 * expected-exception flag become ParamTestData records. An automation result, together with the
 * out-parameter and return records, then becomes OutcomeCondition values.
 */
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using Torrovio.Design.Models;
using Torrovio.Testing.Models;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.Testing.Design.Services
{
	public interface ITestDataFactory
    {
        IEnumerable<ParamTestData> CreateTestData(ComponentIdentity automationId, object[] paramValues, object returnValue, out ParamTestData returnTestData, bool expectedException = false);
        /// <summary>
        /// Same as the overload above, but also receives a MethodInfo. The return record comes back
        /// through the out parameter, not in the returned sequence.
        /// </summary>
        IEnumerable<ParamTestData> CreateTestData(ComponentIdentity automationId, object[] paramValues, object returnValue, out ParamTestData returnTestData, MethodInfo methodInfo, bool expectedException = false);
        ParamTestData CreateParamTestData(DynamicParameterInfo paramInfo, object paramValue = null);
        ParamTestData CreateReturnParamTestData(Type returnType, object returnValue = null);
        IEnumerable<OutcomeCondition> CreateOutcomeConditions(Torrovio.RaltaRix.Models.AutomationResult automationResult, IEnumerable<ParamTestData> outParams, ParamTestData returnTestData);
	}
}
