/*
 * Contract for building the robot manager certificate configuration for an operator and for
 * validating registration and RPA service operator settings, with failures reported through an
 * error string.
 */
using Torrovio.Authentication.Configurations;
using Torrovio.RpaService.Service.Client;

namespace Torrovio.RpaService.Service.Services
{
	public interface IAuthenticationConfigurationService
	{
		AuthenticationConfiguration GetRobotManagerCertificateConfiguration(string operatorId);
		bool ValidateRegistrationOperatorConfig(out string error);
		bool ValidateRpaServiceOperatorConfig(RegistrationRequest request, out string error);
	}
}
