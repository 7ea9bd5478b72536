using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using Moq;
using RaltaRix.Automation;
using RaltaRix.CrossPlatform.Prototypes;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models;
using Torrovio.RaltaRix.Query;
using Torrovio.Shared;
using Torrovio.Shared.Persistence;
using Torrovio.Studio.Shared;
using Torrovio.Testing;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using Xunit;
using IResourceManager = Torrovio.Design.Services.IResourceManager;

namespace Torrovio.Tests
{
    /// <summary>The test explorer's non-WPF services: test data made from an entry point, kept in and read from an automation's resource file.</summary>
    public class StudioTestExplorerTests
    {
        private static readonly ComponentIdentity Login = new ComponentIdentity("login-automation");

        // Login(string user, out int attempts) : bool
        private static readonly DynamicMethodInfo EntryPoint = new DynamicMethodInfo("Login",
            new[] { new DynamicParameterInfo("user", typeof(string), true, false, 0), new DynamicParameterInfo("attempts", typeof(int), false, true, 1) }, typeof(bool));

        [Fact]
        public void TestDataFactory_MakesEntriesFromTheEntryPointAndConditionsFromARun()
        {
            var information = new Mock<ITestAutomationInformationService>();
            information.Setup(i => i.GetEntryPoint(Login)).Returns(EntryPoint);
            var factory = new TestDataFactory(information.Object);

            var entries = factory.CreateTestData(Login, new object[] { "ann" }, true, out var returnTestData).ToList();

            Assert.Equal(new[] { "user", "attempts" }, entries.Select(e => e.Name));
            Assert.True(entries[0].IsIn);
            Assert.Equal("ann", entries[0].Value);
            Assert.False(entries[1].IsIn);
            Assert.Null(entries[1].Value);
            Assert.Equal("Result", returnTestData.Name);
            Assert.Equal(true, returnTestData.Value);

            var passed = factory.CreateOutcomeConditions(new AutomationResult("login-automation", true, new object[] { "ann", 3 }, "Done", (UnitTestResult)null), entries.Where(e => !e.IsIn), returnTestData).ToList();
            Assert.Equal(new[] { "attempts", "Result", "Exit point" }, passed.Select(c => c.Field.Name));
            Assert.Equal(new object[] { 3, true, "Done" }, passed.Select(c => c.ExpectedValue));
            Assert.Equal(new[] { 1, 2, 3 }, passed.Select(c => c.Id));

            var failed = factory.CreateOutcomeConditions(new AutomationResult("login-automation", null, new object[] { "ann", null }, null, new InvalidOperationException("locked"), "", -1), entries.Where(e => !e.IsIn), returnTestData).ToList();
            Assert.Equal(CompareOperator.IsNull, failed[0].Relationship);
            Assert.Equal("Automation exception", failed.Last().Field.Name);
            Assert.Equal(CompareOperator.IsNotNull, failed.Last().Relationship);
        }

        [Fact]
        public void TestDataFactory_RefusesAnAutomationWithoutEntryPoint()
        {
            var factory = new TestDataFactory(new Mock<ITestAutomationInformationService>().Object);

            Assert.Throws<ApplicationException>(() => factory.CreateTestData(Login, new object[0], null, out _));
        }

        [Fact]
        public void TestDataLoader_StoresACopyAsTextAndGivesBackResolvedCopies()
        {
            object stored = null;
            var resources = new Mock<IResourceManager>();
            resources.Setup(r => r.AddObject(TestingConsts.TEST_DATA_RESOURCE_NAME, It.IsAny<object>())).Callback((string _, object value) => stored = value);
            resources.Setup(r => r.Get<AutomationTestDataSet>(TestingConsts.TEST_DATA_RESOURCE_NAME)).Returns(() => (AutomationTestDataSet)stored);
            var resourceHelper = new Mock<ITestDataResourceHelper>();
            resourceHelper.Setup(h => h.GetResourceManager(Login, TestingConsts.TEST_DATA_RESOURCE_NAME, It.IsAny<bool>())).Returns(resources.Object);
            var types = new Mock<ITypeResolutionService>();
            types.Setup(t => t.GetType(It.IsAny<string>(), false)).Returns((string name, bool _) => Type.GetType(name));
            var serializer = new SerializerService();
            var loader = new TestDataLoader(resourceHelper.Object, new TestDataHelper(serializer, types.Object, new Mock<ILogger>().Object, new ObfuscationService()),
                serializer, types.Object, new Mock<IWorkspaceIndexService>().Object, new Mock<IFileSupportService>().Object);

            Assert.Null(loader.GetTestDataSet(Login));

            var factory = new TestDataFactory(new Mock<ITestAutomationInformationService>().Object);
            var testData = new TestData();
            testData.ParamTestDataEntries.AddRange(factory.CreateTestData(Login, new object[] { "ann", 2 }, true, out var returnTestData, EntryPoint));
            testData.ReturnTestData = returnTestData;
            var testDataSet = new AutomationTestDataSet { AutomationId = Login };
            testDataSet.TestDataEntries.Add(testData);

            loader.UpdateTestDataSet(Login, testDataSet);
            resources.Verify(r => r.Save());
            Assert.NotSame(testDataSet, stored);
            Assert.Equal("\"ann\"", ((AutomationTestDataSet)stored).TestDataEntries[0].ParamTestDataEntries[0].ValueText);

            var loaded = loader.GetTestDataSet(Login);
            Assert.NotSame(stored, loaded);
            Assert.Equal(Login, loaded.AutomationId);
            Assert.Equal(new object[] { "ann", 2 }, loaded.TestDataEntries[0].ParamTestDataEntries.Select(p => p.Value));
            Assert.Equal(true, loaded.TestDataEntries[0].ReturnTestData.Value);
        }

        [Fact]
        public void TestDataResourceHelper_FindsTheAutomationsResourceFile()
        {
            var index = new Mock<IWorkspaceIndexService>();
            index.Setup(i => i.GetFileById("login-automation")).Returns(new FileInformation(@"C:\ws\Login.pAuto", "login-automation", DesignerType.Design));
            var factory = new Mock<IResourceFactory>();
            var dependencies = new Mock<IWorkspaceFileDependencyService>();
            dependencies.Setup(d => d.GetDependency(@"C:\ws\Login.pAuto", "TestResults", ".pResources")).Returns(@"C:\ws\Login.pAuto.TestResults.pResources");
            var helper = new TestDataResourceHelper(index.Object, factory.Object, dependencies.Object);

            helper.GetResourceManager(Login, "TestCases", true);
            factory.Verify(f => f.CreateResources(@"C:\ws\Login.pAuto", "TestCases", true, false));
            Assert.Null(helper.GetResourceManager(new ComponentIdentity("not-in-workspace"), "TestCases", true));

            helper.DeleteResourceFile(Login, "TestResults");
            helper.DeleteResourceFile(Login, "TestData");
            dependencies.Verify(d => d.DeleteDependency(@"C:\ws\Login.pAuto.TestResults.pResources"), Times.Once);
            dependencies.Verify(d => d.DeleteDependency(It.IsAny<string>()), Times.Once);
        }

        // Lookup(string user, out string[] names) becomes Lookup(string user, out IEnumerable<string> names) and is saved:
        // the outcome condition's expected names can be converted to the new type, so they are kept.
        [Fact]
        public void TestCaseChangeService_KeepsAnExpectedValueTheNewOutputTypeTakes()
        {
            var oldEntryPoint = new DynamicMethodInfo("Lookup",
                new[] { new DynamicParameterInfo("user", typeof(string), true, false, 0), new DynamicParameterInfo("names", typeof(string[]), false, true, 1) }, typeof(void));
            var newEntryPoint = new DynamicMethodInfo("Lookup",
                new[] { new DynamicParameterInfo("user", typeof(string), true, false, 0), new DynamicParameterInfo("names", typeof(IEnumerable<string>), false, true, 1) }, typeof(void));
            var testCase = new TestCase { TestCaseId = new ComponentIdentity("lookup-case"), AutomationId = Login };
            testCase.ParamTestDataEntries.Add(new ParamTestData { Name = "user", AliasName = "user", Type = typeof(string), IsIn = true, Position = 0, Value = "ann" });
            var names = new ParamTestData { Name = "names", AliasName = "names", Type = typeof(string[]), IsIn = false, Position = 1 };
            testCase.ParamTestDataEntries.Add(names);
            var expected = new[] { "ann", "bob" };
            testCase.OutcomeConditions.Add(new OutcomeCondition { Id = 1, Field = names, ExpectedValue = expected });
            var set = new AutomationTestCaseSet { AutomationId = Login, Signature = new MethodPrototypeSlim(oldEntryPoint) };
            set.TestCases.Add(testCase);

            var designers = new Mock<IDesignerIndexService>();
            var information = new Mock<IComponentInfoService>();
            information.Setup(i => i.IsDesignComponentKind(Login, DesignComponentKind.Automation)).Returns(true);
            var automator = new Mock<IAutomator>();
            automator.Setup(a => a.GetEntryPointMethodInfo()).Returns(newEntryPoint);
            var components = new Mock<IComponentDictionaryService>();
            components.Setup(c => c.GetDesignComponent<IAutomator>(Login, true)).Returns(automator.Object);
            var explorer = new Mock<ITestExplorerService>();
            explorer.Setup(e => e.GetTestCaseSet(Login)).Returns(set);
            var service = new TestCaseChangeService(designers.Object, information.Object, components.Object, new TypeConversionService(), Mock.Of<ITestDataHelper>(),
                Mock.Of<ITestDataFactory>(), explorer.Object, Mock.Of<ILogger>(), Mock.Of<IMemberChangeService>(), Mock.Of<IEnvironmentOverrideService>(),
                Mock.Of<ITestCaseManager>(), Mock.Of<IWorkspaceIndexService>(), Mock.Of<ITestCaseAutomationResultsLoader>());
            service.Initialize();

            designers.Raise(d => d.DesignerSaved += null, new DesignerSavedFileInformationEventArgs(new FileInformation(@"C:\ws\Lookup.pAuto", "login-automation", DesignerType.Component), false));

            var condition = Assert.Single(testCase.OutcomeConditions);
            Assert.Equal(typeof(IEnumerable<string>), condition.Field.Type);
            Assert.Equal(expected, condition.ExpectedValue);
        }
    }
}
