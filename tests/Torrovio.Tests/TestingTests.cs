using System;
using System.ComponentModel.Design;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Shared.Persistence;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using Xunit;

namespace Torrovio.Tests
{
    public class TestingTests
    {
        private readonly Mock<IObfuscationService> mObfuscation = new Mock<IObfuscationService>();

        private TestDataHelper CreateHelper()
        {
            var types = new Mock<ITypeResolutionService>();
            types.Setup(t => t.GetType(It.IsAny<string>(), false)).Returns((string name, bool _) => Type.GetType(name));
            return new TestDataHelper(new SerializerService(), types.Object, new Mock<ILogger>().Object, mObfuscation.Object);
        }

        private static ParamTestData Param(string name, object value, bool isIn = true)
        {
            return new ParamTestData { Name = name, Value = value, IsIn = isIn };
        }

        [Fact]
        public void CloneCopiesTheSetAndResolvesValuesFromTheirText()
        {
            var set = new AutomationTestCaseSet { AutomationId = new ComponentIdentity("Automation-1") };
            var testCase = new TestCase { TestCaseId = new ComponentIdentity("TestCase-1"), TestCaseName = "first" };
            testCase.ParamTestDataEntries.Add(new ParamTestData { Name = "count", IsIn = true, TypeName = typeof(int).AssemblyQualifiedName, ValueText = "5", Value = 5 });
            testCase.ParamTestDataEntries.Add(new ParamTestData { Name = "text", IsIn = true, TypeName = typeof(string).AssemblyQualifiedName });
            set.TestCases.Add(testCase);

            var clone = CreateHelper().Clone(set);

            Assert.NotSame(set, clone);
            Assert.Equal(set.AutomationId, clone.AutomationId);
            var cloned = Assert.Single(clone.TestCases);
            Assert.NotSame(testCase, cloned);
            Assert.Equal("first", cloned.TestCaseName);
            Assert.Equal(testCase.TestCaseId, cloned.TestCaseId);
            Assert.Equal(5, cloned.ParamTestDataEntries[0].Value);
            Assert.Null(cloned.ParamTestDataEntries[1].Value);
            Assert.Throws<ArgumentNullException>(() => CreateHelper().Clone(null));
        }

        [Fact]
        public void InputsMatchComparesOnlyTheInputsOfTheFirst()
        {
            var helper = CreateHelper();
            var recorded = new TestData();
            recorded.ParamTestDataEntries.Add(Param("a", 1));
            recorded.ParamTestDataEntries.Add(Param("result", "x", false));

            var same = new TestCase();
            same.ParamTestDataEntries.Add(Param("a", 1));
            same.ParamTestDataEntries.Add(Param("result", "other", false));
            var otherValue = new TestCase();
            otherValue.ParamTestDataEntries.Add(Param("a", 2));
            var notAnInput = new TestCase();
            notAnInput.ParamTestDataEntries.Add(Param("a", 1, false));

            Assert.True(helper.InputsMatch(recorded, same));
            Assert.False(helper.InputsMatch(recorded, otherValue));
            Assert.False(helper.InputsMatch(recorded, notAnInput));
            Assert.True(helper.InputsMatch(new TestData(), otherValue));
            Assert.Same(same, helper.GetMatchingEntry<TestCase>(new BaseTestData[] { otherValue, same }, recorded));
            Assert.Null(helper.GetMatchingEntry<TestCase>(new BaseTestData[] { otherValue }, recorded));

            Assert.True(helper.ValuesMatch(null, null));
            Assert.False(helper.ValuesMatch(null, 1));
            Assert.False(helper.ValuesMatch(1, null));
            Assert.True(helper.ValuesMatch("a", "a"));
            Assert.Throws<ArgumentNullException>(() => helper.InputsMatch(null, same));
        }

        [Fact]
        public void ObfuscatedValuesAreMarkedAndOnlyMarkedValuesAreUnobfuscated()
        {
            mObfuscation.Setup(o => o.Obfuscate("secret", "pwd")).Returns("X1");
            mObfuscation.Setup(o => o.Unobfuscate("X1", "pwd")).Returns("secret");
            mObfuscation.Setup(o => o.Unobfuscate("bad", "pwd")).Throws(new FormatException());
            var helper = CreateHelper();

            var obfuscated = helper.ObfuscateValue("secret", "pwd");

            Assert.Equal("$[X1]", obfuscated);
            Assert.Equal("secret", helper.UnobfuscateValue(obfuscated, "pwd"));
            Assert.Equal("plain", helper.UnobfuscateValue("plain", "pwd"));
            Assert.Equal("bad", helper.UnobfuscateValue("$[bad]", "pwd"));
            Assert.Throws<ArgumentNullException>(() => helper.ObfuscateValue("secret", " "));
            Assert.Throws<ArgumentNullException>(() => helper.UnobfuscateValue("", "pwd"));
        }

        [Fact]
        public void AutomationExceptionsGiveTheirInnerException()
        {
            var helper = CreateHelper();
            var inner = new InvalidOperationException();

            Assert.Same(inner, helper.GetAutomationInnerException(new AutomationException("failed", inner)));
            var plain = new Exception("plain", inner);
            Assert.Same(plain, helper.GetAutomationInnerException(plain));
            var bare = new AutomationException("failed");
            Assert.Same(bare, helper.GetAutomationInnerException(bare));
        }
    }
}
