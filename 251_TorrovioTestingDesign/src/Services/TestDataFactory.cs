using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Query;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Makes the parameter entries of test data and test cases from an automation's entry point, and the
    /// outcome conditions that expect what a run of the automation gave.
    /// </summary>
    [Service(typeof(ITestDataFactory), ServiceType.Singleton, SupportedContainers.Studio)]
    public class TestDataFactory : ITestDataFactory
    {
        // The names the run results and the result validator know the return value by.
        private const string RESULT_NAME = "Result";

        private readonly ITestAutomationInformationService mTestAutomationInformationService;

        public TestDataFactory(ITestAutomationInformationService testAutomationInformationService)
        {
            mTestAutomationInformationService = testAutomationInformationService;
        }

        public IEnumerable<ParamTestData> CreateTestData(ComponentIdentity automationId, object[] paramValues, object returnValue, out ParamTestData returnTestData, bool expectedException = false)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            var entryPoint = mTestAutomationInformationService.GetEntryPoint(automationId)
                ?? throw new ApplicationException($"Cannot create test data for automation without entry point.  AutomationId: {automationId}");

            return CreateTestData(automationId, paramValues, returnValue, out returnTestData, entryPoint, expectedException);
        }

        /// <summary>
        /// One entry a parameter of the method, holding the value at its position in paramValues (null past
        /// its end). The return entry is null for a void method; with expectedException it is the automation
        /// exception the run ended in, holding returnValue.
        /// </summary>
        public IEnumerable<ParamTestData> CreateTestData(ComponentIdentity automationId, object[] paramValues, object returnValue, out ParamTestData returnTestData, MethodInfo methodInfo, bool expectedException = false)
        {
            if (ComponentIdentity.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException(nameof(automationId));
            }

            if (methodInfo == null)
            {
                throw new ArgumentNullException(nameof(methodInfo));
            }

            var testData = methodInfo.GetParameters()
                .Select(parameter => CreateParamTestData(parameter as DynamicParameterInfo ?? new DynamicParameterInfo(parameter),
                    paramValues != null && parameter.Position >= 0 && parameter.Position < paramValues.Length ? paramValues[parameter.Position] : null))
                .ToList();

            if (expectedException)
            {
                returnTestData = new ExceptionParamTestData { Value = returnValue };
            }
            else
            {
                returnTestData = methodInfo.ReturnType == typeof(void) ? null : CreateReturnParamTestData(methodInfo.ReturnType, returnValue);
            }

            return testData;
        }

        public ParamTestData CreateParamTestData(DynamicParameterInfo paramInfo, object paramValue = null)
        {
            if (paramInfo == null)
            {
                throw new ArgumentNullException(nameof(paramInfo));
            }

            return new ParamTestData
            {
                Name = paramInfo.Name,
                AliasName = paramInfo.AliasName ?? paramInfo.Name,
                Position = paramInfo.Position,
                Type = paramInfo.ParameterType,
                TypeName = paramInfo.ParameterType.FullName,
                IsIn = paramInfo.IsIn,
                Value = paramValue
            };
        }

        public ParamTestData CreateReturnParamTestData(Type returnType, object returnValue = null)
        {
            if (returnType == null)
            {
                throw new ArgumentNullException(nameof(returnType));
            }

            return new ParamTestData
            {
                Name = RESULT_NAME,
                AliasName = RESULT_NAME,
                Position = -1,
                Type = returnType,
                TypeName = returnType.FullName,
                IsIn = false,
                Value = returnValue
            };
        }

        /// <summary>
        /// One condition an output of the run: each out parameter and the return value expect the value the run
        /// gave (null ones expect null), then either the exception it threw (expected to be there) or the exit
        /// point it left by. Conditions are numbered from 1.
        /// </summary>
        public IEnumerable<OutcomeCondition> CreateOutcomeConditions(Torrovio.RaltaRix.Models.AutomationResult automationResult, IEnumerable<ParamTestData> outParams, ParamTestData returnTestData)
        {
            if (automationResult == null)
            {
                throw new ArgumentNullException(nameof(automationResult));
            }

            var conditions = new List<OutcomeCondition>();
            void Add(ParamTestData field, object value) => conditions.Add(new OutcomeCondition
            {
                Id = conditions.Count + 1,
                Field = field,
                Relationship = value == null ? CompareOperator.IsNull : CompareOperator.IsEqualTo,
                ExpectedValue = value,
                ContainsExpectedValue = value != null
            });

            var parameterValues = automationResult.ParameterValues ?? new object[0];
            foreach (var outParam in outParams ?? Enumerable.Empty<ParamTestData>())
            {
                Add(outParam, outParam.Position >= 0 && outParam.Position < parameterValues.Length ? parameterValues[outParam.Position] : null);
            }

            if (returnTestData != null && returnTestData.Type != typeof(void))
            {
                Add(returnTestData, automationResult.Result);
            }

            if (automationResult.ThrewException)
            {
                conditions.Add(new OutcomeCondition { Id = conditions.Count + 1, Field = new ExceptionParamTestData(), Relationship = CompareOperator.IsNotNull });
            }
            else
            {
                Add(new ExitPointParamTestData(), automationResult.ExitPointExecuted);
            }

            return conditions;
        }
    }
}
