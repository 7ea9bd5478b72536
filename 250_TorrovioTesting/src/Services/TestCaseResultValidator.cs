/*
 * Decides whether a test case passed by checking each of its outcome conditions against a finished
 * automation result. Each condition reads one of four things: the return value, the automation
 * exception, the exit point or a parameter value. It compares that through the operator picked by
 * its relationship and stores the outcome on itself. The stored outcomes are then combined, either
 * by requiring all to pass or by an advanced expression. A message is built that lists every
 * failed condition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models;
using RaltaRix.Utils.Extensions;
using Torrovio.Design.CompareOperators;
using Torrovio.Design.Services;
using Torrovio.Testing.Models;
using TestResult = Torrovio.Testing.Models.TestResult;

namespace Torrovio.Testing.Services
{
    [Service(typeof(ITestCaseResultValidator), ServiceType.Pooled, Containers = SupportedContainers.Desktop | SupportedContainers.Network)]
    public class TestCaseResultValidator : ITestCaseResultValidator
    {
        private readonly ICompareOperatorProvider mCompareOperatorProvider;
        private readonly IExpressionEvaluationService mExpressionEvaluationService;
        private readonly ITestDataHelper mTestDataHelper;

        protected internal const String STATUS_FAILED_EXCEPTION = "The test failed with an exception.";
        protected internal const String STATUS_SUCCESS = "The test passed.";
        protected internal const String STATUS_FAILURE = "The test failed.";
        /// <summary>
        /// Format slots: {0} and {1} are line breaks, {2} names the empty part, {3} is the
        /// condition Id and {4} is a line break. The doubled braces survive interpolation as
        /// literal placeholders. For condition 4 this gives "The test failed.", a blank line, then
        /// "Field value of condition 4 was empty.".
        /// </summary>
        protected internal const String STATUS_EMPTY_FIELD = $"{STATUS_FAILURE}{{0}}{{1}}{{2}} value of condition {{3}} was empty.{{4}}The parameters might have been removed from the associated automation.";

        public TestCaseResultValidator(ICompareOperatorProvider compareOperatorProvider, IExpressionEvaluationService expressionEvaluationService, ITestDataHelper testDataHelper)
        {
            mCompareOperatorProvider = compareOperatorProvider;
            mExpressionEvaluationService = expressionEvaluationService;
            mTestDataHelper = testDataHelper;
        }        

        public TestCaseRunResult Validate(TestCase testCase, AutomationResult automationResult)
        {
            if (testCase == null)
                throw new ArgumentNullException(nameof(testCase));

            if (automationResult == null)
                throw new ArgumentNullException(nameof(automationResult));

            var runResult = new TestCaseRunResult();

            if (automationResult.ThrewException)
            {
                // A thrown exception ends validation at once, unless some condition tests the
                // "Automation exception" field; then the exception is an expected outcome and is
                // compared like any other value.
                var exceptionCondition = testCase.OutcomeConditions.Any(val => val.Field != null && val.Field.Name.EqualsIgnoreCase("Automation exception"));

                if (!exceptionCondition)
                {
                    runResult.Message = $"{STATUS_FAILED_EXCEPTION}{Environment.NewLine}{Environment.NewLine}Exception: '{automationResult.ExceptionThrown?.Message}'.";
                    runResult.TestResult = TestResult.ExceptionThrown;

                    return runResult;
                }
            }

            foreach (var condition in testCase.OutcomeConditions)
            {
                // A condition without a field fails the whole test immediately, and the conditions
                // after it are never compared.
                if (condition.Field == null)
                {
                    runResult.Message = string.Format(STATUS_EMPTY_FIELD, Environment.NewLine, Environment.NewLine, "Field", condition.Id, Environment.NewLine);
                    runResult.TestResult = TestResult.Failure;

                    return runResult;
                }

                Object value = null;

                // Field names are matched case-insensitively against three special names. Any
                // other field reads the parameter value at its Position.
                if (condition.Field.Name.EqualsIgnoreCase("Result"))
                {
                    value = automationResult.Result;
                }
                else if (condition.Field.Name.EqualsIgnoreCase("Automation exception"))
                {
                    // For an AutomationException with an inner exception, the inner one is
                    // compared, so conditions are written against the real cause.
                    value = automationResult.ThrewException ? mTestDataHelper.GetAutomationInnerException(automationResult.ExceptionThrown) : null;
                }
                else if (condition.Field.Name.EqualsIgnoreCase("Exit point"))
                {
                    value = automationResult.ExitPointExecuted;
                }
                else
                {
                    value = automationResult.ParameterValues[condition.Field.Position];
                }

                var compareOperator = mCompareOperatorProvider.GetOperator(condition.Relationship);

                // The outcome is written onto the condition itself, so the test case carries these
                // results after validation and the steps below read them back.
                condition.CompareResult = compareOperator.Compare(value, condition.ExpectedValue, out var error);

                if (!condition.CompareResult)
                {
                    condition.FailureMessage = $"The system received an unexpected value ('{value}') for condition {condition.Id},'{condition.Field.AliasName}'." +
                        $"The condition '{condition.Field.AliasName} {compareOperator.Description} {condition.ExpectedValue}' is FALSE.";
                }
            }

            // This is a deferred query; it is enumerated only when the failure text is joined on
            // the next line.
            var tempFailures = testCase.OutcomeConditions.Where(val => val.CompareResult == false);

            var failures = string.Join(Environment.NewLine + Environment.NewLine, tempFailures.Select(v => v.FailureMessage));

            runResult.Message = STATUS_FAILURE;

            if (testCase.AdvancedConditionEnabled)
            {
                // Condition Ids become dictionary keys, so two conditions with the same Id make
                // ToDictionary throw an ArgumentException.
                var conditionResults = testCase.OutcomeConditions.Select(x => new KeyValuePair<int, bool>(x.Id, x.CompareResult))
                                      .ToDictionary(x => x.Key, x => x.Value);


                // True means the expression held for the per-condition outcomes. False covers both
                // an expression that evaluated to false and one that could not run; the latter is
                // reported through failureReason.
                var evalSuccessful = mExpressionEvaluationService.Evaluate(conditionResults, testCase.AdvancedConditionalExpression, out var failureReason);

                if (!evalSuccessful)
                {
                    if (!String.IsNullOrWhiteSpace(failureReason))
                    {
                        runResult.Message += $"{Environment.NewLine}{Environment.NewLine}Failed to execute the conditional expression '{testCase.AdvancedConditionalExpression}'.{Environment.NewLine}Reason - '{failureReason}'";
                    }
                }
                else
                {
                    runResult.Message = STATUS_SUCCESS;
                    runResult.TestResult = TestResult.Success;

                    return runResult;
                }
            }
            else if (testCase.OutcomeConditions.All(val => val.CompareResult))
            {
                runResult.Message = STATUS_SUCCESS;
                runResult.TestResult = TestResult.Success;

                return runResult;
            }            

            // Shows the expression that was tested. Without advanced conditions it is the implicit
            // conjunction: Ids 1, 2 and 3 give "1 AND 2 AND 3".
            var conditionalExpression = (testCase.AdvancedConditionEnabled) ?
                testCase.AdvancedConditionalExpression : string.Join(" AND ", testCase.OutcomeConditions.Select(con => con.Id));

            runResult.Message += $"{Environment.NewLine}{Environment.NewLine}The conditional expression '{conditionalExpression}' is FALSE.";


            // Under an advanced expression every condition may have passed while the expression is
            // still false, leaving no failed conditions to list.
            if(!String.IsNullOrWhiteSpace(failures))
            {
                runResult.Message += $"{Environment.NewLine}{Environment.NewLine}Failed conditions:{Environment.NewLine}{failures}";
            }

            runResult.TestResult = TestResult.Failure;

            return runResult;
        }        
    }
}
