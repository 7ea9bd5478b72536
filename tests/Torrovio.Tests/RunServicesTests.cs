using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Moq;
using RaltaRix.ApplicationFramework.ExpectedWorkHours;
using RaltaRix.ApplicationFramework.StartMyDay;
using RaltaRix.Design;
using RaltaRix.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Deployment;
using Torrovio.Runtime.Core.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The services that a run's components and child runs ask for, on a run's container made as <see cref="RunContainerTests"/>
    /// makes it, of the package <see cref="ServerDeployTests.MakePackage"/> makes.
    /// </summary>
    public class RunServicesTests
    {
        [Fact]
        public void ARunsEventLogAndExpectedWorkHoursComponentsGetTheirServices() => StudioStartTests.RunInOwnDomain(typeof(RuntimeRun), nameof(RuntimeRun.LoadComponentsAskingRunServices));

        [Fact]
        public void AChildRunStartsTheApplicationsOfItsParentsStartMyDay() => StudioStartTests.RunInOwnDomain(typeof(RuntimeRun), nameof(RuntimeRun.StartMyDayInAChildRun));
    }

    internal partial class RuntimeRun
    {
        public void LoadComponentsAskingRunServices()
        {
            // Mono keeps event logs in files where this names them
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(mTemp, "eventlog"));
            var run = Run(out var package, ServerDeployTests.MakePackage(mTemp, typeof(global::RaltaRix.Controls.EventLog), typeof(ExpectedWorkHours)));
            // the run's notification service (the core's WpfUIService) names WPF, which Mono does not load: a mock stands in
            run.AddService(typeof(INotificationService), Mock.Of<INotificationService>());
            var main = package.GetManifest(true).Files.First(f => f.File == SampleProject.MainAutomation + SampleProject.AutomationExtension);

            // Main loaded by the run's loader, as its component provider loads it
            var components = run.GetInstance<IDesignComponentLoader>().Load(new ComponentIdentity(main.Id)).Site.Container.Components.Cast<IComponent>().ToList();

            // the Event Log component's entry, and the service's own (an entry point's start), are in the component's log
            var eventLog = components.OfType<global::RaltaRix.Controls.EventLog>().Single();
            eventLog.WriteLog("an automation's entry");
            run.GetInstance<IEventLoggingService>().WriteLog("Main started", EventLogEntryType.Information, 5001);
            Assert.Equal(new[] { "an automation's entry", "Main started" }, eventLog.GetTable().Rows.Cast<DataRow>().Select(r => (string)r["Message"]));
            Assert.Contains(new EventLog("OS_AUTOMATION").Entries.Cast<EventLogEntry>(), e => e.Message == "an automation's entry" && e.Source == eventLog.Source);
            // the Expected Work Hours component has its service: today has no hours in a new week
            Assert.True(components.OfType<ExpectedWorkHours>().Single().CanDisplay());
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
        }

        public void StartMyDayInAChildRun()
        {
            // the project holds a child project as Deploy packs it as a project asset; the child run is of the package its run gets from its package
            string childProject = SampleProject.Create(Path.Combine(mTemp, "child"));
            DeployTests.RunDeploy(mTemp, "-p \"" + childProject + "\" -o \"" + Path.Combine(mTemp, SampleProject.Name, DeploymentConsts.ASSET_IMPORT_DIRECTORY) + "\" --projectAsset", out _);
            var parent = Run(out _);
            var parentRuntime = new Mock<IRuntime>();
            parentRuntime.Setup(r => r.GetInstance<It.IsAnyType>()).Returns(new InvocationFunc(call => parent.GetInstance(call.Method.GetGenericArguments()[0])));
            var child = mRuntime.GetInstance<IRuntimeContainerFactory>().CreateContainer(parent.GetInstance<IChildPackageProvider>().GetChildPackages().Single(), new ServiceContainer(), parentRuntime.Object);
            Assert.Same(parent.GetInstance<IStartMyDayService>(), child.GetInstance<IStartMyDayService>());

            // the Start My Day file names an executable, which marks its start
            string notes = Path.Combine(mTemp, "notes.sh");
            File.WriteAllText(notes, "#!/bin/sh\ntouch \"$0.started\"\n");
            Process.Start("chmod", "+x \"" + notes + "\"").WaitForExit();
            StartMyDaySettings.FileLocation = Path.Combine(mTemp, "StartMyDay.json");
            File.WriteAllText(StartMyDaySettings.FileLocation, "[ { \"friendly_name\": \"Notes\", \"exe\": { \"path\": \"" + notes + "\" } } ]");

            // the toolbox's Start My Day passes the calls on; an executable starts only where local applications are allowed
            var startMyDay = child.GetInstance<IStartMyDayControlService>();
            StartMyDaySettings.AllowLocalApplications = false;
            Assert.False(startMyDay.StartApplication("Notes"));
            StartMyDaySettings.AllowLocalApplications = true;
            Assert.False(startMyDay.StartApplication("Unknown"));
            Assert.True(startMyDay.StartApplication("Notes"));
            Assert.True(SpinWait.SpinUntil(() => File.Exists(notes + ".started"), TimeSpan.FromSeconds(10)));
        }
    }
}
