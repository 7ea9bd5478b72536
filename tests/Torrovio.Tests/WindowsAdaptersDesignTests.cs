using System.IO;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.ComponentModel;
using Xunit;

namespace Torrovio.Tests
{
    public class WindowsAdaptersDesignTests
    {
        private static bool Resolve(string file, bool checkFileExists, out string workingDir, out string error)
        {
            var path = new ExpandableFilePath(file);
            var startMethod = WindowsProcessStartMethod.Start;
            string targetPath = null, arguments = "-x";
            workingDir = null;
            error = null;
            return WindowsAdapterDesigner.ResolveWindowsPathProperties(ref path, ref workingDir, ref startMethod, ref targetPath, ref arguments, ref error, checkFileExists);
        }

        // The designer holds a field of a type that names WPF: once another test has had Mono fail that type, the designer
        // cannot load in this domain; a fresh domain has no such memory.
        private static void InFreshDomain(System.CrossAppDomainDelegate test)
        {
            System.AppDomain domain = System.AppDomain.CreateDomain("windowsdesign", null, System.AppDomain.CurrentDomain.SetupInformation);
            try { domain.DoCallBack(test); } finally { System.AppDomain.Unload(domain); }
        }

        [Fact]
        public void AProgramsPathGivesItsFolderAsWorkingDirectory() => InFreshDomain(AProgramsPathGivesItsFolder);

        private static void AProgramsPathGivesItsFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wad" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                foreach (string name in new[] { "app.exe", "start.bat" })
                {
                    File.WriteAllText(Path.Combine(dir, name), "");
                    Assert.True(Resolve(Path.Combine(dir, name), true, out string workingDir, out string error));
                    Assert.Equal(dir, workingDir);
                    Assert.Null(error);
                }
            }
            finally { Directory.Delete(dir, true); }
        }

        [Fact]
        public void AProgramNotThereIsTakenAsWrittenWhenItsExistenceIsNotChecked() => InFreshDomain(AProgramNotThereIsTakenAsWritten);

        private static void AProgramNotThereIsTakenAsWritten()
        {
            Assert.True(Resolve("/nowhere/tool.cmd", false, out string workingDir, out string error));
            Assert.Equal("/nowhere", workingDir);
        }
    }
}
