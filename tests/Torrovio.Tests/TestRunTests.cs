using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Moq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Environments;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.CompareOperators;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models;
using Torrovio.RaltaRix.Query;
using Torrovio.RaltaRix.Services;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using Torrovio.Shared.Persistence;
using Torrovio.Shared.System.Services;
using Torrovio.Testing;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using Xunit;
using TestResult = Torrovio.Testing.Models.TestResult;
using TestRunConfig = Torrovio.Testing.Models.TestRunConfig;

namespace Torrovio.Tests
{
    public class TestRunTests
    {
        private delegate bool CompareWithMessage(object actual, object expected, out string message);

        private static readonly ComponentIdentity Calc = new ComponentIdentity("calc");
        private static readonly ComponentIdentity Legacy = new ComponentIdentity("legacy");

        private static TestDataHelper CreateTestDataHelper()
        {
            var types = new Mock<ITypeResolutionService>();
            types.Setup(t => t.GetType(It.IsAny<string>(), false)).Returns((string name, bool _) => Type.GetType(name));
            return new TestDataHelper(new SerializerService(), types.Object, new Mock<ILogger>().Object, new ObfuscationService());
        }

        /// <summary>A validator whose only operator ('is equal to') compares values by their text, as stored values come back as other number types.</summary>
        private static TestCaseResultValidator CreateValidator()
        {
            var equal = new Mock<ICompareOperator>();
            equal.Setup(o => o.Description).Returns("is equal to");
            equal.Setup(o => o.Compare(It.IsAny<object>(), It.IsAny<object>(), out It.Ref<string>.IsAny))
                .Returns(new CompareWithMessage((object actual, object expected, out string message) => { message = null; return Equals(actual?.ToString(), expected?.ToString()); }));
            var operators = new Mock<ICompareOperatorProvider>();
            operators.Setup(p => p.GetOperator(CompareOperator.IsEqualTo)).Returns(equal.Object);
            return new TestCaseResultValidator(operators.Object, new ExpressionEvaluationService(new BooleanExpressionExecutor()), CreateTestDataHelper());
        }

        private static OutcomeCondition Condition(int id, string field, object expected)
        {
            return new OutcomeCondition { Id = id, Field = new ParamTestData { Name = field }, Relationship = CompareOperator.IsEqualTo, ExpectedValue = expected };
        }

        private static TestCase AddingTestCase(string name, int a, int b, int expected)
        {
            var testCase = new TestCase { TestCaseId = new ComponentIdentity(name), TestCaseName = name, AutomationId = Calc, IncludeInBatchExecution = true };
            testCase.ParamTestDataEntries.Add(new ParamTestData { Name = "a", IsIn = true, Position = 0, TypeName = typeof(int).AssemblyQualifiedName, ValueText = a.ToString() });
            testCase.ParamTestDataEntries.Add(new ParamTestData { Name = "b", IsIn = true, Position = 1, TypeName = typeof(int).AssemblyQualifiedName, ValueText = b.ToString() });
            testCase.OutcomeConditions.Add(Condition(1, "Result", expected));
            return testCase;
        }

        [Fact]
        public void ConsoleRunnerRunsThePackagesTestCasesAndLegacyTestsInItsRuntimeAndReportsTheRun()
        {
            var folder = Path.Combine(Path.GetTempPath(), "TestRunTests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The package and, beside it, the test cases the designer stores for it.
                var packageFile = Path.Combine(folder, "Sample.pRaltaRix");
                var persistence = new PersistenceService(new PersistorFactory(new SerializerService(), new FileService(new Mock<ILogger>().Object), new DirectoryService(new Mock<ILogger>().Object)));
                var testCases = new TestCasePackage();
                var set = new AutomationTestCaseSet { AutomationId = Calc };
                set.TestCases.Add(AddingTestCase("adds", 2, 3, 5));
                set.TestCases.Add(AddingTestCase("addsWrongly", 2, 2, 5));
                testCases.AutomationTestCases.Add(set);
                Assert.True(persistence.Save(Path.Combine(folder, "Sample" + TestingConsts.PACKAGE_TESTS_FILE_EXTENSION), testCases));

                var package = new Mock<IRuntimePackage>();
                package.Setup(p => p.Uri).Returns(packageFile);
                var runtimePackage = package.Object;
                var packageLoader = new Mock<IPackageLoader>();
                packageLoader.Setup(l => l.TryLoadPackage(packageFile, out runtimePackage)).Returns(true);

                // The runtime the package's container holds: it runs an adding automation and a legacy test that asserts.
                var runtime = new Mock<IRuntime> { DefaultValue = DefaultValue.Mock };
                var environments = new Mock<IActiveEnvironmentService>();
                environments.Setup(e => e.GetActiveEnvironment()).Returns(ComponentIdentity.Empty);
                runtime.Setup(r => r.GetInstance<IActiveEnvironmentService>()).Returns(environments.Object);
                var status = new Mock<IRuntimeStatusService>();
                status.Setup(s => s.GetStatus()).Returns(RuntimeStatus.Started);
                runtime.Setup(r => r.GetInstance<IRuntimeStatusService>()).Returns(status.Object);
                runtime.Setup(r => r.ExecuteAutomation(Calc, It.IsAny<object[]>()))
                    .Returns((ComponentIdentity id, object[] args) => new AutomationResult("calc", (int)args[0] + (int)args[1], args, null, (UnitTestResult)null));
                runtime.Setup(r => r.ExecuteAutomation(Legacy, It.IsAny<object[]>()))
                    .Returns((ComponentIdentity id, object[] args) => new AutomationResult("legacy", null, args, null, new UnitTestResult { Passed = true, Message = "checked" }));

                var componentInfo = new Mock<IComponentInfoService>();
                componentInfo.Setup(c => c.GetFullName(It.IsAny<ComponentIdentity>())).Returns((ComponentIdentity id) => "Sample." + id);
                var container = new Mock<IDIContainer> { DefaultValue = DefaultValue.Mock };
                container.Setup(c => c.GetInstance<IComponentInfoService>()).Returns(componentInfo.Object);
                container.Setup(c => c.GetInstance<IRuntime>()).Returns(runtime.Object);
                var containerFactory = new Mock<IRuntimeContainerFactory>();
                containerFactory.Setup(f => f.CreateContainer(runtimePackage, It.IsAny<IServiceProvider>(), null)).Returns(container.Object);

                var messages = new List<string>();
                var messageService = new Mock<IConsoleTesterMessageService>();
                messageService.Setup(m => m.DisplayMessage(It.IsAny<string>())).Callback<string>(messages.Add);
                var products = new Mock<IProductService>();
                products.Setup(p => p.GetBrowserVersions()).Returns(new Dictionary<string, Version>());
                var testDataHelper = CreateTestDataHelper();
                // The resolver finds automations through the runtime's message loop, whose interface names WPF's Window
                // (Mono cannot load it): here it answers as for a package whose unit-test automations are Calc and Legacy.
                var legacyResolver = new Mock<ILegacyTestResolver>();
                legacyResolver.Setup(r => r.GetTestIds(runtime.Object, runtimePackage)).Returns(new[] { Calc, Legacy });
                legacyResolver.Setup(r => r.GetStartupId(runtime.Object, runtimePackage, "Calc", false)).Returns(Calc);
                var testCaseLoader = new PackageTestCaseLoader(persistence, new FileService(new Mock<ILogger>().Object), testDataHelper);
                var testRunner = new TestRunner(new TestCaseRunner(testDataHelper, CreateValidator()), new LegacyTestCaseRunner(), products.Object);
                var consoleRunner = new ConsoleTestRunner(new Mock<IDIProvider> { DefaultValue = DefaultValue.Mock }.Object, packageLoader.Object, containerFactory.Object,
                    new PackageTestInformationService(testCaseLoader, legacyResolver.Object), messageService.Object, testRunner, legacyResolver.Object, testCaseLoader);
                consoleRunner.Initialize();

                var run = consoleRunner.RunTests(packageFile, null, null, null);

                Assert.False(run.Success);
                Assert.Equal(3, run.TotalTests);
                Assert.Equal(2, run.SuccessCount);
                Assert.Equal(1, run.FailureCount);
                Assert.Equal(new[] { Calc, Legacy }, run.AutomationTestResults.Select(r => r.AutomationId));
                Assert.Equal(new[] { TestResult.Success, TestResult.Failure }, run.AutomationTestResults[0].TestCaseRuns.Select(r => r.TestResult).ToArray());
                Assert.Equal("checked", run.AutomationTestResults[1].TestCaseRuns.Single().Message);
                Assert.Contains("  Running test. Inputs: 2, 3", messages);
                Assert.Contains("Summary for 'Sample.legacy': Status: PASSED Success: 1 Fail: 0 Did Not Finish: 0 Known Issue: 0", messages);
                Assert.Contains("TEST RUN FAILED", messages);
                runtime.Verify(r => r.Start(It.Is<RuntimeStartArguments>(a => a.RuntimeInfo.ProjectPath == packageFile)), Times.Once);
                runtime.Verify(r => r.Stop(true), Times.Once);

                // A test named that the package does not hold ends the run with an error.
                Assert.Throws<ApplicationException>(() => consoleRunner.RunTests(packageFile, null, "Calc.missing", null));
                Assert.Throws<ApplicationException>(() => consoleRunner.RunTests(Path.Combine(folder, "Other.pRaltaRix"), null, null, null));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void BatchRunSkipsCasesLeftOutOfBatchesOrOfTheEnvironmentAndDoesNotCountIgnoredResults()
        {
            var activeEnvironment = new ComponentIdentity("test-env");
            var set = new AutomationTestCaseSet { AutomationId = Calc };
            TestCase Case(string name, Action<TestCase> change = null)
            {
                var testCase = new TestCase { TestCaseId = new ComponentIdentity(name), TestCaseName = name, IncludeInBatchExecution = true };
                change?.Invoke(testCase);
                set.TestCases.Add(testCase);
                return testCase;
            }
            Case("passes");
            var notInBatch = Case("notInBatch", t => t.IncludeInBatchExecution = false);
            var otherEnvironment = Case("otherEnvironment", t => t.SupportedEnvironments.Add(new ComponentIdentity("prod-env")));
            Case("inThisEnvironment", t => t.SupportedEnvironments.Add(activeEnvironment));
            Case("failsIgnored", t => t.IgnoreResults = true);
            var caseRunner = new Mock<ITestCaseRunner>();
            caseRunner.Setup(r => r.Run(Calc, It.IsAny<TestCase>(), It.IsAny<IRuntime>(), true))
                .Returns((ComponentIdentity id, TestCase t, IRuntime r, bool v) => new TestCaseRunResult { TestResult = t.IgnoreResults ? TestResult.Failure : TestResult.Success });
            var runner = new TestRunner(caseRunner.Object, new Mock<ILegacyTestCaseRunner>().Object, new Mock<IProductService> { DefaultValue = DefaultValue.Mock }.Object);
            var skipped = new List<TestCase>();
            runner.TestCaseRunSkipped += (s, e) => skipped.Add(e.TestCase);
            var information = new ProjectTestInformation();
            information.AutomationTestCaseSets.Add(set);

            var run = runner.RunTests(new TestRunConfig(new Mock<IRuntime> { DefaultValue = DefaultValue.Mock }.Object) { ActiveEnvironment = activeEnvironment }, information);

            Assert.Equal(new[] { notInBatch, otherEnvironment }, skipped);
            var automationRun = Assert.Single(run.AutomationTestResults);
            Assert.Equal(3, automationRun.TestCaseRuns.Count);
            Assert.True(automationRun.Success);
            Assert.Equal(2, automationRun.TotalTests);
            Assert.True(run.Success);

            // Run one by one (not as a batch) a case left out of batches runs.
            Assert.Single(runner.RunTests(new TestRunConfig(new Mock<IRuntime>().Object) { BatchRun = false }, set, new[] { notInBatch }));
        }

        [Fact]
        public void KnownIssuesDoNotFailARunAndAStoppedRuntimeEndsIt()
        {
            var third = new ComponentIdentity("third");
            var legacyRunner = new Mock<ILegacyTestCaseRunner>();
            legacyRunner.Setup(r => r.Run(Calc, It.IsAny<IRuntime>())).Returns(new TestCaseRunResult { TestResult = TestResult.KnownIssue, Message = "bug 12" });
            legacyRunner.Setup(r => r.Run(Legacy, It.IsAny<IRuntime>())).Throws(new RuntimeAbortedException("Runtime stopped."));
            var runner = new TestRunner(new Mock<ITestCaseRunner>().Object, legacyRunner.Object, new Mock<IProductService> { DefaultValue = DefaultValue.Mock }.Object);
            var information = new ProjectTestInformation();
            information.LegacyTestAutomationIds.AddRange(new[] { Calc, Legacy, third });
            var config = new TestRunConfig(new Mock<IRuntime> { DefaultValue = DefaultValue.Mock }.Object);

            var run = runner.RunTests(config, information);

            Assert.True(config.IsRuntimeStopped);
            Assert.Equal(new[] { Calc, Legacy }, run.AutomationTestResults.Select(r => r.AutomationId));
            Assert.True(run.AutomationTestResults[0].Success);
            Assert.True(run.AutomationTestResults[0].TestCaseRuns[0].KnownIssue);
            Assert.False(run.AutomationTestResults[1].Success);
            Assert.Equal(TestResult.NotCompleted, run.AutomationTestResults[1].TestCaseRuns[0].TestResult);
            Assert.Equal(1, run.KnownIssueCount);
            Assert.Equal(1, run.DidNotFinishCount);
            Assert.False(run.Success);
            legacyRunner.Verify(r => r.Run(third, It.IsAny<IRuntime>()), Times.Never);
        }

        [Fact]
        public void ResultPassesOnlyWhenItsConditionsOrTheirExpressionHold()
        {
            var validator = CreateValidator();
            var result = new AutomationResult("calc", 5, new object[0], "Done", (UnitTestResult)null);
            var testCase = new TestCase();
            testCase.OutcomeConditions.Add(Condition(1, "Result", 5));
            testCase.OutcomeConditions.Add(Condition(2, "Exit point", "Failed"));

            var failed = validator.Validate(testCase, result);
            Assert.Equal(TestResult.Failure, failed.TestResult);
            Assert.Contains("The conditional expression '1 AND 2' is FALSE.", failed.Message);
            Assert.Contains("unexpected value ('Done') for condition 2", failed.Message);

            testCase.AdvancedConditionEnabled = true;
            testCase.AdvancedConditionalExpression = "1 OR 2";
            Assert.Equal(TestResult.Success, validator.Validate(testCase, result).TestResult);
            testCase.AdvancedConditionalExpression = "1 AND NOT 2";
            Assert.Equal(TestResult.Success, validator.Validate(testCase, result).TestResult);
            testCase.AdvancedConditionalExpression = "1";
            Assert.Contains("Failed to execute the conditional expression '1'", validator.Validate(testCase, result).Message);

            // An automation that threw fails the test unless a condition looks at its exception.
            var threw = new AutomationResult("calc", null, new object[0], null, new InvalidOperationException("boom"), "calc", 3);
            var exceptionResult = validator.Validate(testCase, threw);
            Assert.Equal(TestResult.ExceptionThrown, exceptionResult.TestResult);
            Assert.Contains("Exception: 'boom'", exceptionResult.Message);
            var expectsException = new TestCase();
            expectsException.OutcomeConditions.Add(Condition(1, "Automation exception", "System.InvalidOperationException: boom"));
            Assert.Equal(TestResult.Success, validator.Validate(expectsException, threw).TestResult);

            // A condition whose field was removed fails the test.
            var noField = new TestCase();
            noField.OutcomeConditions.Add(new OutcomeCondition { Id = 4 });
            Assert.Contains("value of condition 4 was empty", validator.Validate(noField, result).Message);
        }

        [Theory]
        [InlineData(null, false, TestResult.NotCompleted)]
        [InlineData(true, false, TestResult.Success)]
        [InlineData(false, false, TestResult.Failure)]
        [InlineData(false, true, TestResult.KnownIssue)]
        public void LegacyTestResultComesFromItsAssertion(bool? passed, bool knownIssue, TestResult expected)
        {
            var assertion = passed == null ? null : new UnitTestResult { Passed = passed.Value, KnownIssue = knownIssue, Message = "m", KnownIssueMessage = "k" };
            var runtime = new Mock<IRuntime>();
            runtime.Setup(r => r.ExecuteAutomation(Legacy, It.IsAny<object[]>())).Returns(new AutomationResult("legacy", null, new object[0], null, assertion));

            var result = new LegacyTestCaseRunner().Run(Legacy, runtime.Object);

            Assert.Equal(expected, result.TestResult);
            Assert.Equal(passed == null ? null : knownIssue ? "k" : "m", result.Message);
        }

        [Fact]
        public void LegacyTranslationKeepsOneResultATestAndRefusesMore()
        {
            var run = new ProjectTestRun { ProjectPath = "p", SuccessCount = 1, TotalTests = 1, Success = true };
            var empty = new AutomationTestRun { AutomationId = Calc, Name = "Empty" };
            var single = new AutomationTestRun { AutomationId = Legacy, Name = "LegacyCheck" };
            single.TestCaseRuns.Add(new TestCaseRun { AutomationId = Legacy, TestResult = TestResult.Success, Executed = true, Message = "ok" });
            run.AutomationTestResults.Add(empty);
            run.AutomationTestResults.Add(single);

            var legacy = new LegacyTestResultTranslator().Translate(run);

            var result = Assert.Single(legacy.TestCaseResults);
            Assert.Equal("LegacyCheck", result.Name);
            Assert.True(result.Success);
            Assert.Equal("ok", result.Message);
            Assert.True(legacy.Success);
            Assert.Equal(1, legacy.TotalTests);

            single.TestCaseRuns.Add(new TestCaseRun { AutomationId = Legacy, TestResult = TestResult.Failure });
            Assert.Throws<ApplicationException>(() => new LegacyTestResultTranslator().Translate(run));
        }

        [Fact]
        public void ObfuscatedTestValuesComeBackOnlyWithTheirPassword()
        {
            var service = new ObfuscationService();

            var obfuscated = service.Obfuscate("s3cret value", "password");

            Assert.NotEqual(obfuscated, service.Obfuscate("s3cret value", "password"));
            Assert.DoesNotContain("s3cret", obfuscated);
            Assert.Equal("s3cret value", service.Unobfuscate(obfuscated, "password"));
            Assert.Throws<CryptographicException>(() => service.Unobfuscate(obfuscated, "other"));
        }

        [Fact]
        public void ResultHistoryOfACaseKeepsItsTenNewestRunsNewestFirst()
        {
            var automationId = ComponentIdentity.Generate("Automation");
            var testCaseId = ComponentIdentity.Generate("TestCase");
            AutomationTestResultSet stored = null;
            var loader = new Mock<ITestCaseResultLoader>();
            loader.Setup(l => l.GetAutomationTestResultSet(automationId)).Returns(() => stored);
            loader.Setup(l => l.UpdateAutomationTestResultSet(automationId, It.IsAny<AutomationTestResultSet>()))
                .Callback<ComponentIdentity, AutomationTestResultSet>((_, set) => stored = set);
            var manager = new TestCaseResultManager(loader.Object);
            var announced = 0;
            manager.TestCaseResultAdded += (sender, e) => announced++;

            var runs = Enumerable.Range(0, 12).Select(i => new TestCaseRun { TestCaseId = testCaseId, TestResult = TestResult.Success }).ToList();
            runs.ForEach(run => manager.AddTestCaseResult(automationId, testCaseId, run));

            var kept = manager.GetTestCaseResultSet(automationId, testCaseId).TestCaseResults;
            Assert.Equal(10, kept.Count);
            Assert.Same(runs[11], kept[0]);
            Assert.Same(runs[2], kept[9]);
            Assert.Equal(12, announced);
            Assert.Throws<ArgumentNullException>(() => manager.AddTestCaseResult(automationId, testCaseId, null));

            manager.DeleteTestCaseResultSet(automationId, testCaseId);
            Assert.Null(manager.GetTestCaseResultSet(automationId, testCaseId));
        }
    }
}
