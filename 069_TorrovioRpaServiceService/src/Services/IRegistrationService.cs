/*
 * Contract that exposes the registration request and an asynchronous registration reporting
 * success.
 */
using System.Threading.Tasks;
using Torrovio.RpaService.Service.Client;

namespace Torrovio.RpaService.Service.Services
{
	public interface IRegistrationService
	{
		RegistrationRequest RegistrationRequest { get; }

		Task<bool> RegisterAsync();
	}
}
