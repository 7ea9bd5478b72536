using System;
using System.Linq;
using Moq;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared.Services;
using Torrovio.Design.Messages;
using Torrovio.RaltaRix.Models;
using Torrovio.Shared;
using Torrovio.Studio.Runtime.Services;
using Torrovio.Studio.Runtime.ViewModels;
using Torrovio.Studio.Services;
using Torrovio.Testing.Design.Services;
using Torrovio.Testing.Design.ViewModels;
using Torrovio.Testing.Models;
using Torrovio.Testing.Services;
using Xunit;
using TestResult = Torrovio.RaltaRix.Models.TestResult;

namespace Torrovio.Tests
{
    /// <summary>The test windows and the add test case window, run as the dialog service runs them: arguments in, result out.</summary>
    public class TestingViewsTests
    {
        private static readonly ComponentIdentity Login = new ComponentIdentity("login-automation");

        // Login(string user, int attempts) : bool
        private static readonly DynamicMethodInfo EntryPoint = new DynamicMethodInfo("Login",
            new[] { new DynamicParameterInfo("user", typeof(string), true, false, 0), new DynamicParameterInfo("attempts", typeof(int), true, false, 1) }, typeof(bool));

        private static CommandFactory Commands() => new CommandFactory(Mock.Of<IMessageService>(), Mock.Of<ILogger>());

        // A test run from the studio: the test window's view model hands the inputs (TestInputProvider's arguments) to the
        // start test control's, which writes the edited values back and answers Start; the results window's view model hands
        // the run to the results control and closes with the TestResult it answers with.
        [Fact]
        public void TestRun_StartDialogTakesTheEditedInputsAndResultsDialogTheControlsTestResult()
        {
            var aggregator = new EventAggregator();
            var automator = new Mock<IAutomator>();
            automator.Setup(a => a.Id).Returns(Login);
            var names = new Mock<IComponentInfoService>();
            names.Setup(n => n.GetName(automator.Object)).Returns("Login");

            // The window's XAML makes the control (and its view model) before the dialog service initializes the window's.
            var control = new StartTestViewModel(Commands(), new MethodDescriptorFactory(), aggregator);
            var dialog = new TestViewModel(Mock.Of<IDIProvider>(), aggregator, names.Object);
            var inputs = new object[] { "ann", 0 };
            dialog.InitializeDialog(new object[] { automator.Object, EntryPoint, inputs, true });

            Assert.Equal("Login", dialog.AutomationName);
            Assert.Equal("ann", control.MethodDescriptor.GetValue("user"));
            Assert.True(control.StartApplications);
            control.MethodDescriptor.SetValue("attempts", 3);
            control.StartApplications = false;
            control.StartCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.True(dialog.Result.IsSuccess);
            Assert.False(dialog.Result.StartApplications);
            Assert.Equal(new object[] { "ann", 3 }, inputs);

            // An event test (StartTestEventView) has no inputs: the automator and whether it uses adapters; Cancel refuses.
            var eventAggregator = new EventAggregator();
            var eventControl = new StartTestViewModel(Commands(), new MethodDescriptorFactory(), eventAggregator);
            var eventDialog = new TestViewModel(Mock.Of<IDIProvider>(), eventAggregator, names.Object);
            eventDialog.InitializeDialog(new object[] { automator.Object, false });
            Assert.Null(eventControl.MethodDescriptor);
            eventControl.CancelCommand.Execute(null);
            Assert.True(eventDialog.CloseWindow);
            Assert.False(eventDialog.Result.IsSuccess);

            // The results control's view model (TestResultsViewModel) names WPF's Visibility, which Mono cannot load: a
            // handler of the same messages stands in for it.
            var results = new ResultsViewModel(aggregator);
            object shown = null;
            aggregator.RegisterHandler<ResultsViewModelInitializedMessage>(m => shown = m.Arguments);
            var run = new object[] { automator.Object, EntryPoint, new AutomationResult("login-automation", true, inputs, null, (UnitTestResult)null), true, true };
            results.InitializeDialog(run);
            Assert.Same(run, shown);
            aggregator.SendMessage(new ResultsViewModelCompletedMessage(new TestResult { AutomationId = "login-automation", TestAgain = true }));
            Assert.True(results.CloseWindow);
            Assert.True(results.Result.TestAgain);
        }

        // Add a test case: the window's view model proposes the automation's first free name, refuses one the automation
        // has (ignoring case) and keeps the window open, then closes with the trimmed name.
        [Fact]
        public void AddTestCaseDialog_ProposesAFreeNameRefusesATakenOneAndAnswersTheTrimmedName()
        {
            var set = new AutomationTestCaseSet { AutomationId = Login };
            set.TestCases.Add(new TestCase { TestCaseName = "Testcase1" });
            var explorer = new Mock<ITestExplorerService>();
            explorer.Setup(e => e.GetTestCaseSet(Login)).Returns(set);
            // The names are checked against the explorer's test cases alone (the dialog service names WPF's Window: Mono cannot mock it).
            var creator = new TestExplorerItemCreator(explorer.Object, null, null, null, null);
            var dialog = new AddTestCaseViewModel(Commands(), creator);

            dialog.InitializeDialog(new object[] { Login, null });
            Assert.Equal("Testcase2", dialog.Name);

            dialog.Name = "testcase1 ";
            dialog.AddCommand.Execute(null);
            Assert.False(dialog.CloseWindow);
            Assert.Null(dialog.Result);
            Assert.Contains("Test case name already exists", dialog.GetErrors("Name").Cast<string>());

            dialog.Name = " Login locked ";
            dialog.AddCommand.Execute(null);
            Assert.True(dialog.CloseWindow);
            Assert.Equal("Login locked", dialog.Result);
        }
    }
}
