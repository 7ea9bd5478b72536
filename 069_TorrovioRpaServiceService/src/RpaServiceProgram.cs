/*
 * Builds the dependency container, registers common, registration, heartbeat, robot-mapping and
 * authentication services, then resolves the service object and hands it to ServiceBase.Run, which
 * blocks until the service stops. Every registration must happen before the IRpaService lookup,
 * because resolving it builds RpaService with its constructor dependencies taken from the
 * container.
 */
using System.Runtime.InteropServices;
using System.ServiceProcess;
using Torrovio.RpaService.Common;
using Torrovio.RpaService.Service.Services;
using Torrovio.Shared;
using Torrovio.Shared.DependencyInjection;

namespace Torrovio.RpaService.Service
{
    public class RpaServiceProgram
    {
        private const int STD_OUTPUT_HANDLE = -11;
        private const int STD_INPUT_HANDLE = -10;

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern nint GetStdHandle(int nStdHandle);

        /// <summary>
        /// Publicly readable and privately set; Main assigns it once, before any registration.
        /// </summary>
        public static IDIContainer ServiceContainer { get; private set; }
        public static void Main(string[] args)
        {
            ServiceContainer = new DIContainer();
            // The factory reads ServiceContainer, so the property must already be assigned when
            // the next line resolves this singleton.
            ServiceContainer.AddSingleton(() => { return new ContainerRegistrationService(ServiceContainer); });

            var regService = ServiceContainer.GetInstance<ContainerRegistrationService>();

            regService.RegisterCommonServices();

            ServiceContainer.AddSingleton<IRegistrationService, RegistrationService>();
            ServiceContainer.AddSingleton<IHeartbeatService, HeartbeatService>();
            ServiceContainer.AddSingleton<IRobotMapperService, RobotMapperService>();

            ServiceContainer.AddSingleton<IRpaService, RpaService>();

            // Transient registrations give a fresh instance on each resolution, so each consumer
            // gets its own authentication configuration service.
            ServiceContainer.AddTransient<IAuthenticationConfigurationService, AuthenticationConfigurationService>();
            ServiceContainer.AddTransient<Services.RefreshToken.RobotManagerTokenRefreshStrategy>();
            ServiceContainer.AddTransient<Services.RefreshToken.EntraTokenRefreshStrategy>();
            ServiceContainer.AddTransient<Services.RefreshToken.RefreshTokenHandler>();
            ServiceContainer.AddTransient<Client.NetworkClient>();

            var authRegService = new Authentication.Services.AuthenticationRegistrationService();
            authRegService.LoadContainerServices(ServiceContainer);

            var svcInstance = ServiceContainer.GetInstance<IRpaService>();

            // The cast holds because the registered implementation, RpaService, derives from
            // ServiceBase.
            ServiceBase.Run((ServiceBase)svcInstance);
        }
    }
}
