using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Moq;
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.Deploy;
using Torrovio.Deployment.Design.Services;
using Torrovio.Shared.System.Services;
using Torrovio.Studio.Shared;
using Torrovio.Tools.Services;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// The Deploy tool: the built Deploy.exe started under Mono, and the console deployment service its Main
    /// asks the container for, given the sample project and the collaborators the container would give it.
    /// </summary>
    public class DeployTests : IDisposable
    {
        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "deploy-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> mErrors = new List<string>();
        private readonly Mock<IProjectService> mProject = new Mock<IProjectService>();
        private readonly Mock<IDeploymentCreator> mCreator = new Mock<IDeploymentCreator>();
        private readonly Mock<IAssetCreator> mAssets = new Mock<IAssetCreator>();
        private readonly Mock<IWorkspaceIndexService> mIndex = new Mock<IWorkspaceIndexService>();
        private readonly Mock<IProjectInformationService> mInformation = new Mock<IProjectInformationService>();
        private readonly Mock<IConsoleLogger> mLogger = new Mock<IConsoleLogger>();

        public DeployTests()
        {
            Directory.CreateDirectory(mTemp);
            mLogger.Setup(l => l.LogError(It.IsAny<string>())).Callback<string>(mErrors.Add);
        }

        public void Dispose() => Directory.Delete(mTemp, true);

        [Fact]
        public void DeployWithoutAProjectPrintsItsOptionsAndExitsMinus2()
        {
            var output = RunDeploy("-o " + mTemp, out int exitCode);

            Assert.Equal(-2, exitCode);
            Assert.Contains("Required option 'p, project' is missing", output);
            Assert.Contains("--projectAsset", output);
        }

        [Fact]
        public void DeployBuildsThePackageOfTheSampleProject()
        {
            var project = SampleProject.Create(mTemp);
            var output = Path.Combine(mTemp, "out");

            var console = RunDeploy($"-p \"{project}\" -o \"{output}\"", out int exitCode);

            Assert.True(exitCode == 0, console);
            var package = Path.Combine(output, SampleProject.Name + ".torrovio");
            Assert.Contains($"Deployment package created - '{package}'", console);
            using (var zip = new System.IO.Compression.ZipArchive(File.OpenRead(package)))
            {
                // the project made from the studio's default template has a new project's deployment version
                using (var manifest = new StreamReader(zip.GetEntry("_package_.manifest").Open()))
                {
                    Assert.Equal("1.0", (string)Newtonsoft.Json.Linq.JObject.Parse(manifest.ReadToEnd())["Version"]);
                }
            }
        }

        // A project holding an asset (the sample's own asset package in its Assets folder) opens, its asset's files
        // initialized by the designer container's asset file initializers, and the asset goes into the package.
        [Fact]
        public void DeployPackagesAProjectThatHoldsAnAsset()
        {
            var asset = Path.Combine(mTemp, "asset");
            RunDeploy($"-p \"{SampleProject.Create(mTemp)}\" -o \"{asset}\" --projectAsset", out int exitCode);
            Assert.Equal(0, exitCode);
            var project = SampleProject.Create(Path.Combine(mTemp, "holder"));
            Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(project), "Assets"));
            File.Copy(Path.Combine(asset, SampleProject.Name + ".torrovioAsset"), Path.Combine(Path.GetDirectoryName(project), "Assets", "Lib.torrovioAsset"));

            var console = RunDeploy($"-p \"{project}\" -o \"{Path.Combine(mTemp, "out")}\"", out exitCode);

            Assert.True(exitCode == 0, console);
            using (var zip = new System.IO.Compression.ZipArchive(File.OpenRead(Path.Combine(mTemp, "out", SampleProject.Name + ".torrovio"))))
            {
                Assert.Contains(zip.Entries, e => e.FullName == "Assets/Lib.torrovioAsset");
            }
        }

        [Fact]
        public void MissingProjectFileFailsBeforeTheProjectIsOpened()
        {
            var missing = Path.Combine(mTemp, "Missing.torrovioProject");

            Assert.False(Service().Deploy(new DeployOptions { ProjectFile = missing }));

            Assert.Equal(new[] { $"File does not exist - '{missing}'" }, mErrors);
            mProject.Verify(p => p.Open(It.IsAny<string>(), It.IsAny<bool>()), Times.Never());
        }

        [Fact]
        public void ProjectThatDoesNotOpenOrThrowsFailsWithTheReason()
        {
            var project = SampleProject.Create(mTemp);
            mProject.SetupSequence(p => p.Open(project, false)).Returns(false).Throws(new IOException("locked"));

            Assert.False(Service().Deploy(new DeployOptions { ProjectFile = project }));
            Assert.False(Service().Deploy(new DeployOptions { ProjectFile = project }));

            Assert.Equal(new[] { $"Error opening project: '{project}'", $"Error opening project: '{project}'. locked" }, mErrors);
            mCreator.VerifyNoOtherCalls();
        }

        [Fact]
        public void ProjectIsPackagedWithTheGivenOutputAndNameAndProjectAssetOutranksAComponent()
        {
            var project = OpenedSample();
            string created = "SampleProject.zip", error = null;
            mCreator.Setup(c => c.Deploy(mTemp, "Sample", It.IsAny<bool>(), false, out created, out error)).Returns(true);

            Assert.True(Service().Deploy(new DeployOptions { ProjectFile = project, OutputDirectory = mTemp, PackageFileName = "Sample" }));
            Assert.True(Service().Deploy(new DeployOptions { ProjectFile = project, OutputDirectory = mTemp, PackageFileName = "Sample", ComponentName = SampleProject.MainAutomation, IsProjectAsset = true }));

            mCreator.Verify(c => c.Deploy(mTemp, "Sample", false, false, out created, out error), Times.Once());
            mCreator.Verify(c => c.Deploy(mTemp, "Sample", true, false, out created, out error), Times.Once());
            mAssets.VerifyNoOtherCalls();
        }

        [Fact]
        public void FailedProjectPackageReportsTheCreatorsError()
        {
            var project = OpenedSample();
            string created = null, error = "disk full";
            mCreator.Setup(c => c.Deploy(null, null, false, false, out created, out error)).Returns(false);

            Assert.False(Service().Deploy(new DeployOptions { ProjectFile = project }));

            Assert.Equal(new[] { "Deployment failed. Error: 'disk full'" }, mErrors);
        }

        [Fact]
        public void ComponentAssetIsFoundAmongRulesByNameIgnoringCaseAndGoesToTheProjectBinFolder()
        {
            var project = OpenedSample();
            var directory = Path.GetDirectoryName(project);
            var automation = Path.Combine(directory, SampleProject.TestAutomation + SampleProject.AutomationExtension);
            mIndex.Setup(i => i.GetAllFiles()).Returns(new[]
            {
                new FileInformation(Path.Combine(directory, "MainTest.txt"), "Text-1", DesignerType.Design),
                new FileInformation(automation, "Automator-1", DesignerType.Rule),
            });
            mInformation.Setup(i => i.ProjectPath).Returns(project);
            string created = "MainTest.asset", error = null;
            mAssets.Setup(a => a.CreateAsset(Path.Combine(directory, "bin"), It.Is<ComponentIdentity>(id => id.ToString() == "Automator-1"), out created, out error)).Returns(true);

            Assert.True(Service().Deploy(new DeployOptions { ProjectFile = project, ComponentName = "maintest" }));
            Assert.False(Service().Deploy(new DeployOptions { ProjectFile = project, ComponentName = "Other" }));

            Assert.Equal(new[] { "The package doesn't have a component named 'Other'" }, mErrors);
            mCreator.VerifyNoOtherCalls();
        }

        private string OpenedSample()
        {
            var project = SampleProject.Create(mTemp);
            mProject.Setup(p => p.Open(project, false)).Returns(true);
            return project;
        }

        private ConsoleDeploymentService Service()
        {
            return new ConsoleDeploymentService(mProject.Object, mCreator.Object, new FileService(new Mock<Torrovio.Shared.ILogger>().Object), mLogger.Object, mAssets.Object, mIndex.Object, mInformation.Object);
        }

        /// <summary>
        /// Starts the built Deploy.exe with the runtime product pointing at its folder, as the tool's
        /// assembly resolver asks; returns what it wrote.
        /// </summary>
        private string RunDeploy(string arguments, out int exitCode) => RunDeploy(mTemp, arguments, out exitCode);

        internal static string RunDeploy(string home, string arguments, out int exitCode)
        {
            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string configuration = Path.GetFileName(Path.GetDirectoryName(testDir.TrimEnd('/')));
            string root = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", ".."));
            string deployDir = Path.Combine(root, "programs", "Deploy", "bin", configuration, "net48");

            var info = new ProcessStartInfo("mono", Path.Combine(deployDir, "Deploy.exe") + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                if (((string)variable.Key).StartsWith("TORROVIO_", StringComparison.OrdinalIgnoreCase))
                {
                    info.EnvironmentVariables.Remove((string)variable.Key);
                }
            }
            info.EnvironmentVariables["TORROVIO_PRODUCT_Runtime3"] = deployDir;
            info.EnvironmentVariables["HOME"] = home;

            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000));
                exitCode = (int)(sbyte)process.ExitCode;
                return output + error.Result;
            }
        }
    }
}
