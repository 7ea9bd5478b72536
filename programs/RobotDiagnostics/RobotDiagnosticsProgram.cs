using System;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Robot.Diagnostics.Startup;
using Torrovio.Shared.DependencyInjection;

namespace Torrovio.Robot.Diagnostics
{
    /// <summary>
    /// The start of Torrovio.Robot.Diagnostics.exe, which the runtime's Report Problem starts
    /// ("Utility ProcessService --utilityName ReportProblem"). No start of the tool came with the code: this one sets up
    /// the container as the diagnostics' registration service describes it (startup services from the arguments, the
    /// [Registration] services, the watch on assemblies loaded later, the view models and windows) and hands the
    /// arguments to RobotDiagnosticsShim, which starts the tool, a utility or a headless service.
    /// </summary>
    internal static class RobotDiagnosticsProgram
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var container = new DIContainer();
            var registrationService = new RegistrationService(container);
            registrationService.RegisterStartupServices(args);
            registrationService.RegisterRequiredServices();
            container.GetInstance<IAssemblyLoadedService>().Start();
            registrationService.RegisterUI();

            new RobotDiagnosticsShim(container).Launch(args);
        }
    }
}
